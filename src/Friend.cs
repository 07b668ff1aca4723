/*
 * Plain data holder for a social-network friend, built from string fields.
 */
using System;

public class Friend
{
    public enum FriendGender
    {
        Male,
        Female
    }

    public Friend(string id, string name, string firstName, string gender, string pictureUrl, bool hasInstalledApp)
    {
        Id = id;
        Name = name;
        FirstName = firstName;
        // A null gender, or "male" in any letter case, gives Male. Every other value, such as
        // "Female" or "unknown", gives Female.
        Gender = (gender == null || gender.ToLower().Equals("male")) ? FriendGender.Male : FriendGender.Female;
        PictureUrl = pictureUrl;
        HasInstalledApp = hasInstalledApp;
    }

    public string Id
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public string FirstName
    {
        get;
        set;
    }

    public FriendGender Gender
    {
        get;
        set;
    }

    public string PictureUrl
    {
        get;
        set;
    }

    public bool HasInstalledApp
    {
        get;
        set;
    }
}
