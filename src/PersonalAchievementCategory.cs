/// <summary>
/// Ids of the personal streak achievements; each is one of AchievementUtil.personalAchievements and
/// its text is the localisation key "ap_" + id.
/// </summary>
public static class PersonalAchievementCategory
{
    public const int Win10TimesInCow = 8;
    public const int Win20TimesInCow = 9;
    public const int Win30TimesInCow = 10;
    public const int Win50TimesEatAllInCow = 11;
}
