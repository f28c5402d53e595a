/*
 * Keeps a list of groups that always has a designated default group, and resolves an item's
 * category text to one of those groups. SetDefaultGroup must be called before GetGroup, which
 * throws until a default exists. Category lookup matches only the first category in the text
 * against group display names, and falls back to the default group. MapOutlookColorToColor
 * converts a numeric color index into a packed color value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookGroups : List<Group>
{
    #region Fields

    /// <summary>
    /// Set only through SetDefaultGroup; the same instance is also stored as a member of the list.
    /// </summary>
    public Group DefaultGroup { get; private set; }

    #endregion

    #region Methods

    public void SetDefaultGroup(Group defaultGroup)
    {
        // Removes the previous default so that replacing it leaves one default entry. Remove drops
        // only the first occurrence. A new default that is already in the list is added a second
        // time.
        if (Contains(DefaultGroup))
        {
            Remove(DefaultGroup);
        }

        DefaultGroup = defaultGroup;
        Add(DefaultGroup);
    }

    /// <summary>
    /// Accepts indexes 0 through 25 and packs each RGB triple with ColorHelper. Some indexes give
    /// identical colors, for example 3 and 16.
    /// </summary>
    public static int MapOutlookColorToColor(int outlookColor)
    {
        switch (outlookColor)
        {
            case 0:
                return ColorHelper.RgbValuesToColor(0xFF, 0x8C, 0x00);
            case 1:
                return ColorHelper.RgbValuesToColor(0xFF, 0x00, 0x00);
            case 2:
                return ColorHelper.RgbValuesToColor(0x00, 0x80, 0x00);
            case 3:
                return ColorHelper.RgbValuesToColor(0x00, 0x00, 0xFF);
            case 4:
                return ColorHelper.RgbValuesToColor(0x80, 0x00, 0x80);
            case 5:
                return ColorHelper.RgbValuesToColor(0x8B, 0x45, 0x13);
            case 6:
                return ColorHelper.RgbValuesToColor(0x00, 0x80, 0x80);
            case 7:
                return ColorHelper.RgbValuesToColor(0x00, 0x00, 0x80);
            case 8:
                return ColorHelper.RgbValuesToColor(0x80, 0x5A, 0x00);
            case 9:
                return ColorHelper.RgbValuesToColor(0x80, 0x00, 0x00);
            case 10:
                return ColorHelper.RgbValuesToColor(0x00, 0xCE, 0xD1);
            case 11:
                return ColorHelper.RgbValuesToColor(0x00, 0x80, 0x80);
            case 12:
                return ColorHelper.RgbValuesToColor(0x9A, 0xCD, 0x32);
            case 13:
                return ColorHelper.RgbValuesToColor(0x80, 0x80, 0x80);
            case 14:
                return ColorHelper.RgbValuesToColor(0xC0, 0xC0, 0xC0);
            case 15:
                return ColorHelper.RgbValuesToColor(0xFF, 0xC0, 0xCB);
            case 16:
                return ColorHelper.RgbValuesToColor(0x00, 0x00, 0xFF);
            case 17:
                return ColorHelper.RgbValuesToColor(0x00, 0xFF, 0x00);
            case 18:
                return ColorHelper.RgbValuesToColor(0xD3, 0xD3, 0xD3);
            case 19:
                return ColorHelper.RgbValuesToColor(0x9A, 0xCD, 0x00);
            case 20:
                return ColorHelper.RgbValuesToColor(0xC0, 0xFF, 0xC0);
            case 21:
                return ColorHelper.RgbValuesToColor(0x80, 0x00, 0x80);
            case 22:
                return ColorHelper.RgbValuesToColor(0x80, 0x00, 0x00);
            case 23:
                return ColorHelper.RgbValuesToColor(0x80, 0x80, 0x00);
            case 24:
                return ColorHelper.RgbValuesToColor(0x80, 0x80, 0x80);
            case 25:
                return ColorHelper.RgbValuesToColor(0x00, 0x00, 0x9A);
            // Negative values and values above 25 have no mapping and throw.
            default:
                throw new ArgumentOutOfRangeException("outlookColor");
        }
    }

    public Group GetGroup(string categories)
    {
        if (DefaultGroup == null)
        {
            throw new Exception("No default group found");
        }

        if (string.IsNullOrEmpty(categories))
        {
            return DefaultGroup;
        }

        // Split always yields at least one element, so First cannot throw. For example, "Work;
        // Personal" gives "Work", and "; Work" gives an empty name that usually falls back to the
        // default.
        string categoryName = categories.Split(';').First().Trim();
        // The comparison is exact and case-sensitive. If several groups share a display name, the
        // earliest one in the list wins.
        Group group = this.FirstOrDefault(x => x.DisplayName == categoryName);
        if (group == null)
        {
            group = DefaultGroup;
        }

        return group;
    }

    #endregion
}
