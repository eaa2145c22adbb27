namespace ElleTia.Data
{
    /// <summary>
    /// Values equal System.Data.CommandType members, so a cast between the two enums keeps meaning.
    /// </summary>
    public enum CmdType
    {
        //
        // Summary:
        //     An SQL text command.
        Text = 1,
        //
        // Summary:
        //     The name of a stored procedure.
        StoredProcedure = 4,
        //
        // Summary:
        //     The name of a table.
        TableDirect = 512
    }
}
