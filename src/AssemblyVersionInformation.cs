/*
 * Holds one version record: major and minor numbers, a timestamp, a user string and detail lines,
 * with a compact text form built from the two numbers.
 */
using System;
using System.Deployment;
using System.Deployment.Application;

public class AssemblyVersionInformation
{
    public DateTime Stamp { get; set; }
    public string User { get; set; }
    public int Minor { get; set; }
    public int Major { get; set; }
    public string[] Details { get; set; }

    public AssemblyVersionInformation(int Major, int Minor, string When, string Who, string[] What)
    {
        // Convert.ToDateTime parses using the current culture and throws FormatException for text
        // it cannot read, so construction fails on a bad When.
        this.Stamp = Convert.ToDateTime(When);
        this.Minor = Minor;
        this.Major = Major;
        this.User = Who;
        this.Details = What;
    }

    public string GetVersionString()
    {
        // Example: Major 2 and Minor 5 give "2V5".
        return Major.ToString() + "V" + Minor.ToString();
    }
}
