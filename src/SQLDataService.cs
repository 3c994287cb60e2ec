/*
 * Opens two SQLite files in the Data folder and makes sure the players table exists. It finds a
 * player by hardware id, the primary key, or by name, giving null when nothing matches. New
 * players start with isBanned set to "False".
 */
using System.IO;
using SQLite;

public class SQLDataService
{
    private SQLiteConnection playersConnection;
    private SQLiteConnection gameQueueConnection;

    public SQLDataService(string playersDatabase, string gameQueueDatabase)
    {
        playersConnection = new SQLiteConnection(Path.Combine(Utilities.GetDataDirectory(), playersDatabase));
        gameQueueConnection = new SQLiteConnection(Path.Combine(Utilities.GetDataDirectory(), gameQueueDatabase));
        playersConnection.CreateTable<PlayerData>();
    }

    public PlayerData GetPlayer(string hwid)
    {
        return playersConnection.Find<PlayerData>(hwid);
    }

    public PlayerData GetPlayerName(string name)
    {
        return playersConnection.Table<PlayerData>().Where(p => p.name == name).FirstOrDefault();
    }

    public void CreatePlayerData(string hwid, string name)
    {
        playersConnection.Insert(new PlayerData { hwid = hwid, name = name, isBanned = "False" });
    }
}
