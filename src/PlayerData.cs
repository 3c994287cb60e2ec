using SQLite;

/// <summary>
/// A player's row in the players database; isBanned holds "True" or "False".
/// </summary>
public class PlayerData
{
    [PrimaryKey]
    public string hwid { get; set; }
    public string name { get; set; }
    public string isBanned { get; set; }
}
