namespace GARLEREX.HuntTag.Models
{
    /// <summary>
    /// A row of "SELECT name FROM sqlite_master".
    /// </summary>
    public class TableName
    {
        public string Name { get; set; }
    }
}
