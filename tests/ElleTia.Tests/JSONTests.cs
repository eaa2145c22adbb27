/*
 * Exercises the JSON type from ElleTia.Javascript entirely in memory. It parses JSON text, query
 * strings and URLs into trees, then reads them through indexers, paths and typed properties. It
 * also builds and edits arrays and objects, converts DataSets, and writes JSON, query strings and
 * XML. The rest covers file round trips, searching, sorting, filtering, stack use and pivoting.
 * The class has no fields, and every fact builds its own values, so no fact depends on another
 * having run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using ElleTia.Javascript;
using Xunit;

namespace ElleTia.Tests
{
    public class JSONTests
    {
        [Fact]
        public void ParseAndRead()
        {
            JSON j = new JSON("{\"a\":[1,{\"b\":\"x\\u0041\\n\"}],\"n\":-2.5,\"t\":true,\"z\":null,\"d\":\"2020-01-02 03:04:05\"}");
            Assert.Equal("xA\n", j["a"][1]["b"].String);
            // A negative index counts back from the end, so in the two-item array -1 reaches the
            // same node as 1.
            Assert.Same(j["a"][1], j["a"][-1]);
            // FindAt follows a dotted path where numeric parts index arrays. Find locates the key
            // b below the root without a path.
            Assert.Same(j["a"][1]["b"], j.FindAt("a.1.b"));
            Assert.Same(j["a"][1]["b"], j.Find("b"));
            Assert.Equal(1, j["a"][0].Integer);
            Assert.Equal(-2.5, j["n"].Number);
            Assert.True(j["t"].Boolean && j["t"].IsBoolean && j["n"].IsNumber && j["a"].IsArray && j.IsDictionary);
            // A key that is absent yields a node that reads as null and empty instead of throwing.
            Assert.True(j["z"].IsNull && j["missing"].IsNull && j["missing"].IsEmpty);
            Assert.Equal("", j["missing"].SafeString);
            // Only the string in d reads as a date; "xA\n" does not.
            Assert.True(j["d"].IsDateTime && !j["a"][1]["b"].IsDateTime);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), j["d"].DateTime);
            Assert.Equal(new DateTime(2020, 1, 2), j["d"].Date);
            // Time drops the seconds: the stored 03:04:05 comes back with a time of day of
            // 03:04:00.
            Assert.Equal(new TimeSpan(3, 4, 0), j["d"].Time.TimeOfDay);
            // Text that is not JSON but has the shape a=1&b=2 is read as keys and values.
            Assert.Equal("2", new JSON("a=1&b=2")["b"].String);
            // From a URL only the query part is read, and a repeated key joins its values with a
            // comma: a=1&a=3 gives "1,3".
            Assert.Equal("1,3", new JSON("http://x/y?a=1&a=3")["a"].String);
            // Forty digits followed by a letter must be neither a number nor convert to a nonzero
            // number.
            JSON code = new JSON("1234567890123456789012345678901234567890A");
            Task<bool> check = Task.Run(() => code.IsNumber || code.Number != 0);
            // The five-second wait also requires the parse to finish instead of running on.
            Assert.True(check.Wait(5000) && !check.Result);
        }

        [Fact]
        public void ParseErrorsAndPrimitives()
        {
            Assert.StartsWith("Error parsing JSON string", new JSON("{\"a\":\"\\uZZZZ\"}")["a"].String);
            Assert.True(new JSON("null").IsNull);
            // Text that is neither JSON nor key=value pairs is kept as one plain string.
            Assert.Equal("plain text", new JSON("plain text").String);
            // With false as the second argument the text comes back unchanged as a string.
            Assert.Equal("{x}", new JSON("{x}", false).String);
        }

        [Fact]
        public void BuildAndEdit()
        {
            // The string "1" is written as the number 1. The '.' separator splits "b.c" into a
            // path, so an object b is created to hold c.
            JSON j = new JSON().Add("a", "1").Add("b.c", new JSON(2), '.');
            Assert.Equal("{\"a\":1,\"b\":{\"c\":2}}", j.ToString());
            Assert.Equal("[\"x\",3,true]", new JSON(new object[] { "x", 3, true }).ToString());
            Assert.Equal("[\"x\",\"y\"]", new JSON(new String[] { "x", "y" }).ToString());
            Assert.Equal("[1,false]", new JSON(new JSON[] { new JSON(1L), new JSON(false) }).ToString());
            Assert.Equal("{\"k\":\"v\"}", new JSON(new Dictionary<String, JSON> { { "k", new JSON("v") } }).ToString());
            // A DateTime at midnight is written as the date alone, and a TimeSpan as hh:mm:ss on
            // the next line.
            Assert.Equal("\"2020-01-02\"", new JSON(new DateTime(2020, 1, 2)).ToString());
            Assert.Equal("\"01:02:03\"", new JSON(new TimeSpan(1, 2, 3)).ToString());

            JSON arr = new JSON("[1]");
            // Setting index 3 on a one-item array pads the gap with nulls: [1] becomes
            // [1,null,null,4].
            arr[3] = new JSON("4");
            Assert.Equal("[1,null,null,4]", arr.ToString());
            // Concat appends the items of an array and single values alike: four items, plus 5 and
            // 6, make six.
            arr.Concat(new JSON("[5]"), new JSON("6"));
            Assert.Equal(6, arr.Length);
            arr.Remove("4");
            // Lowering Length truncates the array to its first two items.
            arr.Length = 2;
            Assert.Equal("[1,null]", arr.ToString());
            // Raising Length pads the array with nulls.
            arr.Length = 3;
            Assert.Equal("[1,null,null]", arr.ToString());
            JSON grown = new JSON("a");
            // A numeric index on a scalar turns it into an array with the old value first: "a"
            // then [2] gives ["a",null,3].
            grown[2] = new JSON("3");
            Assert.Equal("[\"a\",null,3]", grown.ToString());
            // SetDynamic lets a missing key be read as a new node, so dyn["x"]["y"] can be
            // assigned in one step.
            JSON dyn = new JSON().SetDynamic();
            dyn["x"]["y"] = new JSON("1");
            Assert.Equal("{\"x\":{\"y\":1}}", dyn.ToString());
            JSON nullKey = new JSON();
            // KeyIfNull supplies the key that is used when the indexer is given a null key.
            nullKey.KeyIfNull = "nk";
            nullKey[(String)null] = new JSON("1");
            Assert.True(nullKey.Contains("nk"));
            JSON src = new JSON("{\"a\":[1,2]}");
            // Copy is deep and Clone shares the inner nodes. After src["a"] gains an item, deep
            // still has 2 items while shallow sees 3.
            JSON deep = src.Copy(), shallow = new JSON().Clone(src);
            src["a"].Add("3");
            Assert.Equal(2, deep["a"].Length);
            Assert.Equal(3, shallow["a"].Length);
            // RemoveEach drops every item equal to one in the argument, including repeats:
            // [1,2,3,2] minus [2,3] leaves [1].
            Assert.Equal("[1]", new JSON("[1,2,3,2]").RemoveEach(new JSON("[2,3]")).ToString());
            // Clear empties the node and returns it, so it then reads as null.
            Assert.True(src.Clear().IsNull);
        }

        [Fact]
        public void EditErrors()
        {
            // Each edit that does not fit the node's kind throws JSONException. That covers a
            // keyed add or string key on an array, and an unkeyed add, numeric index, Length or
            // array concat on an object.
            Assert.Throws<JSONException>(() => new JSON("[1]").Add("k", "v"));
            Assert.Throws<JSONException>(() => new JSON("{\"a\":1}").Add("v"));
            Assert.Throws<JSONException>(() => new JSON("{\"a\":1}")[5] = new JSON("1"));
            Assert.Throws<JSONException>(() => new JSON("[1]")["k"] = new JSON("1"));
            Assert.Throws<JSONException>(() => new JSON("{\"a\":1}").Length = 3);
            Assert.Throws<JSONException>(() => new JSON("{\"a\":1}").Concat(new JSON("[1]")));
        }

        [Fact]
        public void FromDataSet()
        {
            DataTable t = new DataTable("t");
            t.Columns.Add("id", typeof(int));
            t.Columns.Add("p.q");
            t.Rows.Add(1, "x");
            t.Rows.Add(2, DBNull.Value);
            DataSet ds = new DataSet();
            ds.Tables.Add(t);
            // A DataSet becomes an array of tables, each an array of row objects. DBNull becomes
            // null, and the dotted column name stays one flat key.
            Assert.Equal("[[{\"id\":1,\"p.q\":\"x\"},{\"id\":2,\"p.q\":null}]]", new JSON(ds).ToString());
            // With a default and a separator, "p.q" nests as p holding q, and the DBNull cell
            // takes the default "-".
            Assert.Equal("[{\"id\":1,\"p\":{\"q\":\"x\"}},{\"id\":2,\"p\":{\"q\":\"-\"}}]", new JSON(t, "-", '.').ToString());
            // A single row becomes one object. Without a separator "p.q" stays flat, and its null
            // takes the default "none".
            Assert.Equal("{\"id\":2,\"p.q\":\"none\"}", new JSON(t.Rows[1], "none").ToString());
        }

        [Fact]
        public void WriteOut()
        {
            JSON j = new JSON("{\"a\":{\"c\":[1,\"q\\\"\"]},\"b\":{\"_attributes\":{\"id\":\"7\"},\"_value\":\"t\"}}");
            // ToJSON(true) writes compact text. The escaped quote survives, and the string "7"
            // under _attributes comes out as the number 7.
            Assert.Equal("{\"a\":{\"c\":[1,\"q\\\"\"]},\"b\":{\"_attributes\":{\"id\":7},\"_value\":\"t\"}}", j.ToJSON(true));
            // A callback name wraps the output as a call ending in a semicolon.
            Assert.Equal("cb({\"a\":1});", new JSON("{\"a\":1}").ToJSON("cb", true));
            // The default output puts each member on its own line, indented three spaces, with the
            // platform's newline.
            Assert.Equal("{" + Environment.NewLine + "   \"a\":1" + Environment.NewLine + "}", new JSON("{\"a\":1}").ToJSON());
            // ToQueryString joins top-level keys as name=value pairs after a question mark.
            Assert.Equal("?a=1&b=2", new JSON("{\"a\":1,\"b\":2}").ToQueryString());
            // ToXmlNode wraps the tree in a root element, and an array's items run together as
            // text: 1 and q" give 1q". The _attributes object becomes XML attributes and _value
            // becomes the element text.
            Assert.Equal("<root><a><c>1q\"</c></a><b id=\"7\">t</b></root>", j.ToXmlNode().OuterXml);
            // When the object has a single top-level key, ToXML uses that key as the outer element
            // instead of root.
            Assert.Equal("<r><b id=\"7\">t</b><c>1</c></r>", new JSON("{\"r\":{\"b\":{\"_attributes\":{\"id\":\"7\"},\"_value\":\"t\"},\"c\":1}}").ToXML());
            Assert.Equal("<book id=\"b1\" lang=\"en\">Dune</book>", new JSON("{\"book\":{\"_attributes\":{\"id\":\"b1\",\"lang\":\"en\"},\"_value\":\"Dune\"}}").ToXML());
        }

        [Fact]
        public void SaveAndLoadFile()
        {
            String file = Path.GetTempFileName();
            // Save writes compact text, so loading it back gives the same string.
            new JSON("{\"a\":[1,2]}").Save(file);
            Assert.Equal("{\"a\":[1,2]}", JSON.Load(file).ToString());
            File.Delete(file);

            // Loading a missing file does not throw. It returns a node with errors and no data,
            // and its Exception names the path and wraps the file error.
            JSON missing = JSON.Load("missing.json");
            Assert.True(missing.HasErrors() && !missing.HasData());
            Assert.Equal("Couldn't load JSON from: missing.json", missing.Exception.Message);
            Assert.Equal("File not found.", missing.Exception.InnerException.Message);
            // The temp file has just been deleted, so this path has no existing directory. Save
            // reports that failure by throwing, unlike Load.
            Assert.Throws<JSONException>(() => new JSON("1").Save(Path.Combine(file, "no", "such")));
        }

        [Fact]
        public void SearchAndCheck()
        {
            JSON j = new JSON("{\"Name\":\"x\",\"list\":[\"a\",\"b\",\"a\"]}");
            // Contains matches keys by default. Passing true also searches values, which is how
            // "b" in the list is found.
            Assert.True(j.Contains("Name") && !j.Contains("b") && j.Contains("b", true));
            // Key matching is case-sensitive unless a StringComparison is given.
            Assert.True(j.Contains("name", StringComparison.OrdinalIgnoreCase) && !j.Contains("name"));
            // The start index skips earlier matches: searching for "a" from 1 finds the one at 2.
            Assert.Equal(2, j["list"].IndexOf("a", 1));
            Assert.Equal(-1, j["list"].IndexOf("c"));
            // On an object, IndexOf with true finds the key's position among the keys, and
            // InternalIndex then reads that same position, 1.
            Assert.Equal(1, j.IndexOf("list", true));
            Assert.Equal(1, j.InternalIndex);
            // On a raw string, IndexOf gives the substring's offset: "lo" starts at 3 in "hello".
            Assert.Equal(3, new JSON("hello", false).IndexOf("lo"));
            Assert.True(j.HasData() && !j.HasErrors() && j.Exception == null);
            // HasErrors(true) looks into nested nodes and counts a key named error there.
            Assert.True(new JSON("{\"a\":{\"error\":1}}").HasErrors(true));
            // Is compares references, while Equals compares content, so a copy is equal but not
            // the same node.
            Assert.True(j.Is(j) && !j.Is(j.Copy()) && j.Equals(j.Copy()));
            Assert.True(JSON.IsNullOrEmpty(null) && JSON.IsNullOrEmpty(new JSON("[]")) && !JSON.IsNullOrEmpty(j));
            Assert.True(JSON.Safe(null).IsNull);
            // Safe returns the fallback j because the first argument is empty.
            Assert.Same(j, JSON.Safe(new JSON(), j));
        }

        [Fact]
        public void Order()
        {
            // Numbers sort by value, so 10 comes after 2.
            Assert.Equal("[1,2,10]", new JSON("[10,2,1]").Sort().ToString());
            // SortDesc puts "b" before "ab" before "a".
            Assert.Equal("[\"b\",\"ab\",\"a\"]", new JSON("[\"a\",\"b\",\"ab\"]").SortDesc().ToString());
            // On an object, Sort orders the keys.
            Assert.Equal("{\"a\":2,\"b\":1}", new JSON("{\"b\":1,\"a\":2}").Sort().ToString());
            // Sorting by a key orders the objects by that member, and GetMax and GetMin return the
            // whole object holding the largest or smallest value.
            JSON people = new JSON("[{\"n\":\"x\",\"age\":30},{\"n\":\"y\",\"age\":20}]");
            Assert.Equal("y", people.Sort("age")[0]["n"].String);
            Assert.Equal("x", people.GetMax("age")["n"].String);
            Assert.Equal("y", people.GetMin("age")["n"].String);
            // Without a key, GetMax compares the items themselves.
            Assert.Equal("9", new JSON("[3,9,1]").GetMax().String);
            Assert.Equal("[2,1]", new JSON("[1,2]").Swap(0, 1).ToString());
            // Numbers compare by value (2 < 10) and strings alphabetically, and an array with an
            // extra item compares greater.
            Assert.True(new JSON("2") < new JSON("10") && new JSON("b") > new JSON("a") && new JSON("[1,2]") > new JSON("[1]"));
            // Date strings compare as dates, and false is below true.
            Assert.True(new JSON("2020-01-02") >= new JSON("2020-01-01") && new JSON("false") <= new JSON("true"));
            // == and != compare content, not references.
            Assert.True(new JSON("[1,\"a\"]") == new JSON("[1,\"a\"]") && new JSON("[1]") != new JSON("[2]"));
            // Equals accepts a plain string, and an empty node equals null.
            Assert.True(new JSON("1").Equals("1") && new JSON().Equals(null));
        }

        [Fact]
        public void Iterate()
        {
            JSON j = new JSON("{\"a\":1,\"b\":2,\"c\":3}");
            String keys = "";
            // Enumerating an object yields its child nodes in insertion order, each carrying its
            // Key.
            foreach(JSON v in j) {
                keys += v.Key + v.String;
            }
            Assert.Equal("a1b2c3", keys);
            // The bool indexer walks the items through InternalIndex. The two reads return 1 and
            // then 2, and the position ends at 1.
            Assert.Equal("1", j[true].String);
            Assert.Equal("2", j[false].String);
            Assert.Equal(1, j.InternalIndex);
            // Position 3 is past the last of three items, so IsOutOfRange holds and the bool
            // indexer gives a null node.
            j.InternalIndex = 3;
            Assert.True(j.IsOutOfRange && j[true].IsNull);
            JSON nested = new JSON("[[1,2],[3]]");
            // Moving the inner array's InternalIndex to 1 makes IsCOOR true on the outer node.
            nested[0].InternalIndex = 1;
            Assert.True(nested.IsCOOR);
        }

        [Fact]
        public void Filter()
        {
            // Filter keeps only the array items that appear in the list, so both "b" entries go.
            Assert.Equal("[\"a\",\"c\"]", new JSON("[\"a\",\"b\",\"c\",\"b\"]").Filter(new JSON("[\"a\",\"c\"]")).ToString());
            Assert.Equal("[\"a\",\"c\"]", new JSON("[\"a\",\"b\",\"c\",\"b\"]").Filter("a,c").ToString());
            Assert.Equal("{\"a\":1,\"c\":3}", new JSON("{\"a\":1,\"b\":2,\"c\":3}").Filter(new JSON("[\"a\",\"c\"]")).ToString());
            // With a comma-separated string, key matching ignores case, so "A" keeps a.
            Assert.Equal("{\"a\":1,\"c\":3}", new JSON("{\"a\":1,\"b\":2,\"c\":3}").Filter("A,c").ToString());
            // On a raw string, the listed characters are collected one list entry at a time: both
            // o's first, then the three l's, giving "oolll".
            Assert.Equal("oolll", new JSON("hello world", false).Filter(new JSON("[\"o\",\"l\"]")).String);
            Assert.Equal("oo", new JSON("hello world", false).Filter("o").String);
        }

        [Fact]
        public void StackAndPivot()
        {
            // Push appends and returns the node, so the calls chain. Peek reads the last item
            // without removing it, and Pop removes and returns it.
            JSON stack = new JSON().Push("1").Push(new JSON("{\"a\":2}"));
            Assert.Equal("2", stack.Peek()["a"].String);
            Assert.Equal("2", stack.Pop()["a"].String);
            Assert.Equal("[1]", stack.ToString());
            // Push is only accepted on an array; an object throws.
            Assert.Throws<JSONException>(() => new JSON("{\"a\":1}").Push("x"));

            String rows = "[{\"k\":\"x\",\"v\":1},{\"k\":\"y\",\"v\":2},{\"k\":\"x\",\"v\":3},{\"v\":4}]";
            // Rows are grouped by k, and a row with no k goes under "_other0". The true argument
            // gathers each group's v values into an array.
            Assert.Equal("{\"x\":[1,3],\"y\":[2],\"_other0\":[4]}", new JSON(rows).Pivot("k", "v", true).ToString());
            // Without a value key, each group collects the rows with the k member removed.
            Assert.Equal("{\"x\":[{\"v\":1},{\"v\":3}],\"y\":[{\"v\":2}],\"_other0\":[{\"v\":4}]}", new JSON(rows).Pivot("k", true).ToString());
            // Without true, a later row replaces an earlier one, so x ends with 3.
            Assert.Equal("{\"x\":3,\"y\":2,\"_other0\":4}", new JSON(rows).Pivot("k", "v").ToString());
            Assert.Equal("{\"x\":{\"v\":3},\"y\":{\"v\":2},\"_other0\":{\"v\":4}}", new JSON(rows).Pivot("k").ToString());
            // Pivot by key needs objects; an array of numbers throws.
            Assert.Throws<JSONException>(() => new JSON("[1,2]").Pivot("k"));

            // With no argument Pivot transposes. Two rows of three become three rows of two, an
            // array of objects becomes an object of arrays, and the reverse also holds.
            Assert.Equal("[[1,4],[2,5],[3,6]]", new JSON("[[1,2,3],[4,5,6]]").Pivot().ToString());
            Assert.Equal("{\"a\":[1,3],\"b\":[2,4]}", new JSON("[{\"a\":1,\"b\":2},{\"a\":3,\"b\":4}]").Pivot().ToString());
            Assert.Equal("[{\"a\":1,\"b\":3},{\"a\":2,\"b\":4}]", new JSON("{\"a\":[1,2],\"b\":[3,4]}").Pivot().ToString());
            // For an object of objects, the inner and outer keys swap places.
            Assert.Equal("{\"processor\":{\"osx\":\"intel\",\"win\":\"amd\"},\"os\":{\"osx\":\"Mac\",\"win\":\"Win\"}}",
                new JSON("{\"osx\":{\"processor\":\"intel\",\"os\":\"Mac\"},\"win\":{\"processor\":\"amd\",\"os\":\"Win\"}}").Pivot().ToString());
            // Items of mixed kinds, an array next to an object, cannot be transposed and throw.
            Assert.Throws<JSONException>(() => new JSON("[[1],{\"a\":1}]").Pivot());
        }
    }
}
