using System;
using System.IO;

namespace Sollavik.Services;
/// <summary>
/// Connection settings for the accounting program's SQL Server database (Microinvest Warehouse).
/// An empty Username means Windows authentication.
/// </summary>
public sealed class MicroinvestConnection
{
    public string Server { get; set; } = "";
    public string Database { get; set; } = "";
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";

    /// <summary>Names the server and the database, never the password.</summary>
    public string Describe()
    {
        return Server + " / " + Database;
    }

    /// <summary>
    /// The accounting program's own configuration on this computer: a text file of key=value
    /// lines (Server, Database, Username, Password; keys case-insensitive, [sections] and ';'
    /// comments skipped).
    /// </summary>
    public static string LocalConfigPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "Microinvest", "Warehouse Pro", "Warehouse.ini");

    /// <summary>
    /// Reads the connection from LocalConfigPath. A missing file, a read error or a file without
    /// server and database raises MicroinvestConfigException, whose message the window shows.
    /// </summary>
    public static MicroinvestConnection Local()
    {
        string path = LocalConfigPath;
        if (!File.Exists(path))
            throw new MicroinvestConfigException("Не е намерена конфигурация на Микроинвест на този компютър: " + path);
        string[] lines;
        try
        {
            lines = File.ReadAllLines(path);
        }
        catch (Exception ex)
        {
            throw new MicroinvestConfigException("Конфигурацията на Микроинвест не може да бъде прочетена: " + path + "\n" + ex.Message, ex);
        }
        var connection = new MicroinvestConnection();
        foreach (string raw in lines)
        {
            string line = raw.Trim();
            int eq = line.IndexOf('=');
            if (eq <= 0 || line.StartsWith(";") || line.StartsWith("["))
                continue;
            string value = line.Substring(eq + 1).Trim();
            switch (line.Substring(0, eq).Trim().ToLowerInvariant())
            {
                case "server": connection.Server = value; break;
                case "database": connection.Database = value; break;
                case "username": connection.Username = value; break;
                case "password": connection.Password = value; break;
            }
        }
        if (connection.Server.Length == 0 || connection.Database.Length == 0)
            throw new MicroinvestConfigException("В конфигурацията на Микроинвест липсва сървър или база данни: " + path);
        return connection;
    }
}

/// <summary>The accounting program's configuration on this computer is missing or unreadable.</summary>
public sealed class MicroinvestConfigException : Exception
{
    public MicroinvestConfigException(string message, Exception inner = null) : base(message, inner) { }
}
