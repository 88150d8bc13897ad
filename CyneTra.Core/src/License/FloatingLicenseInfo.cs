using System;
using System.IO;
using Newtonsoft.Json;

namespace CyneTra.Core.License;

/// <summary>
/// The floating-licence settings kept in license.json in the application folder: the licence
/// server's address, the token of the last sign-in and whether licences are checked in on close.
/// </summary>
public class FloatingLicenseInfo
{
    /// <summary>The licence server; by default a port on this machine.</summary>
    public string ServerUrl { get; set; } = "http://127.0.0.1:48219/";
    public string Token { get; set; } = "";
    public bool AutoCheckin { get; set; } = true;

    public static string GetFilePath()
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.json");
    }

    /// <summary>Reads license.json; the defaults when the file is missing or unreadable.</summary>
    public static FloatingLicenseInfo ReadData()
    {
        try
        {
            string sPath = GetFilePath();
            if (File.Exists(sPath))
                return JsonConvert.DeserializeObject<FloatingLicenseInfo>(File.ReadAllText(sPath)) ?? new FloatingLicenseInfo();
        }
        catch (Exception)
        {
        }
        return new FloatingLicenseInfo();
    }

    public bool SaveData()
    {
        try
        {
            File.WriteAllText(GetFilePath(), JsonConvert.SerializeObject(this, Formatting.Indented));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
