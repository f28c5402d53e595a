/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into activities with
 * groups, and lists the calendar folders of the default store. GetEvents attaches to a running
 * Outlook or starts one, builds category groups, then for each requested calendar filters items to
 * the from–to window, skips out-of-range ones, and clips the rest to the window.
 * GetAllCalendarFolders walks the folder tree recursively through AddCalendarFolders. Every COM
 * member is reached by name through InvokeMethod, and each fetched COM object is released with
 * Marshal.ReleaseComObject once the code is done with it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using System.IO;

namespace ClientPlugins.Timelines.OutlookCalendar;

public static class OutlookCalendarImporter
{
    #region Methods

    /// <summary>
    /// Returns one activity per kept appointment across all given calendars. Grouping is by Outlook
    /// category when useCategories is true, otherwise by subject. Non-all-day times are clipped to
    /// from–to. The outer finally releases the application object even when a later call throws.
    /// </summary>
    public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
    {
        object app = null;
        try
        {
            try
            {
                try
                {
                    // Attaches to an already running Outlook. When that throws COMException, the
                    // outer catch starts a new instance instead.
                    app = MarshalEx.GetActiveObject("Outlook.Application");
                }
                catch (FileNotFoundException ex)
                {
                    // Only this class-factory failure is retried once after logging. Any other
                    // FileNotFoundException propagates to the caller.
                    if (!ex.Message.Contains("Retrieving the COM class factory for component with CLSID {0006F03A-0000-0000-C000-000000000046} failed"))
                    {
                        throw;
                    }

                    ApplicationLog.WriteError(ex);
                    // A COMException from this retry is also handled by the outer catch, which
                    // starts a new instance.
                    app = MarshalEx.GetActiveObject("Outlook.Application");
                }
            }
            catch (COMException ex)
            {
                ApplicationLog.WriteError(ex);
                app = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
            }

            object session = InvokeMethod(app, StringResources.GetString(22356), BindingFlags.GetProperty);

            List<Activity> list = new();

            OutlookGroups groups = new();

            object ns = InvokeMethod(app, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");

            try
            {
                // Every Outlook category becomes a group whose SourceId and display name are the
                // category name. These are later looked up by an item's Categories text.
                IEnumerable categoryItems = (IEnumerable)InvokeMethod(ns, "Categories", BindingFlags.GetProperty);
                foreach (object calendarGroup in categoryItems)
                {
                    Group group = getNewGroup();
                    group.SourceId = group.DisplayName = InvokeMethod(calendarGroup, "Name", BindingFlags.GetProperty).ToString();
                    group.Color = OutlookGroups.MapOutlookColorToColor((int)InvokeMethod(calendarGroup, "Color", BindingFlags.GetProperty));
                    group.DisplayKey = group.DisplayName;

                    groups.Add(group);
                }

                Marshal.ReleaseComObject(categoryItems);
            }
            catch (COMException)
            {
                //Do not add Outlook calendar groups if COMException is thrown
            }

            // Keeps items that start on or before 'to' and end on or after 'from', so items that
            // only partly overlap the window are kept. Both dates use the same format string from
            // the resources.
            string filter = $"[Start] <= \"{to.ToString(StringResources.GetString(21750))}\" AND [End] >= \"{from.ToString(StringResources.GetString(21750))}\"";

            foreach (OutlookCalendar outlookCalendar in outlookCalendars)
            {
                // A null calendar id means the default calendar folder. Otherwise the folder is
                // fetched by its stored id.
                object calendar = outlookCalendar.OutlookCalendarId == null
                    ? InvokeMethod(ns, "GetDefaultFolder", BindingFlags.InvokeMethod, 9) // 9 - olFolderCalendar
                    : InvokeMethod(session, "GetFolderFromID", BindingFlags.InvokeMethod, outlookCalendar.OutlookCalendarId);

                object app1 = InvokeMethod(calendar, "Application", BindingFlags.InvokeMethod, null);

                Group group = getNewGroup();
                group.DisplayName = outlookCalendar.Name;
                group.DisplayKey = group.DisplayName;
                group.Color = outlookCalendar.Color;
                group.SourceId = outlookCalendar.OutlookCalendarId;

                // Set per calendar, so items whose categories match no known group presumably fall
                // into the current calendar's group.
                groups.SetDefaultGroup(group);

                InvokeMethod(app1, "Setting", BindingFlags.InvokeMethod, "AutoResolveResources", false);
                InvokeMethod(app1, StringResources.GetString(21669), BindingFlags.SetProperty, true);

                object restrictedOutlookItems = InvokeMethod(app1, "Restrict", BindingFlags.InvokeMethod, filter);

                object eventItem = InvokeMethod(restrictedOutlookItems, StringResources.GetString(21683), BindingFlags.InvokeMethod, null);

                Dictionary<string, Group> categoryGroups = new();

                while (eventItem != null)
                {
                    DateTime startTime = (DateTime)InvokeMethod(eventItem, "Start", BindingFlags.GetProperty);
                    DateTime endTime = (DateTime)InvokeMethod(eventItem, "End", BindingFlags.GetProperty);
                    bool allDayEvent = (bool)InvokeMethod(eventItem, "AllDayEvent", BindingFlags.GetProperty);
                    // Since && binds tighter than ||, this reads (not all-day and outside window
                    // or zero/negative length) or (all-day and starting after the window's shifted
                    // start date). For example, with window 09:00–17:00, a 17:30–18:00 item is
                    // skipped, and so is a 10:00–10:00 item.
                    if (allDayEvent == false
                        && (startTime > to || endTime < from || startTime >= endTime) ||
                        (allDayEvent &&
                        DateTimeHelper.FromUnshiftedDateTime(startTime) > from.AsStartDate(dayStartShift)))
                    {
                        // The item is released before moving on, so each skipped item is freed
                        // just like kept ones.
                        Marshal.ReleaseComObject(eventItem);
                        eventItem = InvokeMethod(restrictedOutlookItems, "FindNext", BindingFlags.InvokeMethod);
                        continue;
                    }

                    string subject = InvokeMethod(eventItem, "Subject", BindingFlags.GetProperty).ToString();
                    string location = InvokeMethod(eventItem, "Location", BindingFlags.GetProperty).ToString();
                    string nameDetail = InvokeMethod(eventItem, StringResources.GetString(21603), BindingFlags.GetProperty).ToString();
                    string body = InvokeMethod(eventItem, "Body", BindingFlags.GetProperty).ToString();
                    string id = InvokeMethod(eventItem, "EntryID", BindingFlags.GetProperty).ToString();

                    Activity activity = getNewActivity();
                    // A non-empty detail is appended in brackets. For example, subject "Review"
                    // and detail "Room 2" give "Review [Room 2]".
                    activity.DisplayName = subject + (string.IsNullOrEmpty(nameDetail) ? "" : " [" + nameDetail + "]");
                    activity.SourceId = id;

                    string categories = InvokeMethod(eventItem, "Categories", BindingFlags.GetProperty).ToString();

                    if (useCategories)
                    {
                        activity.Group = groups.GetGroup(categories);
                    }
                    else
                    {
                        string categoryKey = subject;
                        // The key is lower-cased, so "Standup" and "standup" share one group named
                        // after the first spelling seen. The dictionary is rebuilt for each
                        // calendar, so subject groups are not shared between calendars.
                        if (!categoryGroups.ContainsKey(categoryKey.ToLower()))
                        {
                            Group subjectGroup = getNewGroup();
                            subjectGroup.DisplayName = categoryKey;
                            subjectGroup.DisplayKey = subjectGroup.DisplayName;
                            // The colour is derived from the subject text.
                            subjectGroup.Color = RandomColorGenerator.GetRandomColor(categoryKey);
                            subjectGroup.SourceId = categoryKey;

                            categoryGroups.Add(categoryKey.ToLower(), subjectGroup);
                        }

                        activity.Group = categoryGroups[categoryKey.ToLower()];
                    }

                    // No location gives just the body. Location with a body gives "Location: X", a
                    // newline, then the body. Location alone gives only "Location: X".
                    string tooltip = string.IsNullOrEmpty(location)
                        ? body
                        : !string.IsNullOrEmpty(body)
                            ? "Location: " + location + Environment.NewLine + body
                            : "Location: " + location;

                    activity.TooltipDescription = tooltip;
                    activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(tooltip);
                    activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(tooltip);

                    // All-day items span the whole requested window and are marked inactive,
                    // rather than using their own times.
                    if (allDayEvent)
                    {
                        activity.StartTime = from;
                        activity.EndTime = to;
                        activity.IsActive = false;
                    }
                    else
                    {
                        // Clips to the window. For example, an item from 16:00 to 18:00 with the
                        // window ending at 17:00 becomes 16:00–17:00.
                        activity.StartTime = from > startTime ? from : startTime;
                        activity.EndTime = to < endTime ? to : endTime;
                    }

                    list.Add(activity);

                    Marshal.ReleaseComObject(eventItem);
                    eventItem = InvokeMethod(restrictedOutlookItems, "FindNext", BindingFlags.InvokeMethod);
                }

                Marshal.ReleaseComObject(app1);
                Marshal.ReleaseComObject(calendar);
            }

            Marshal.ReleaseComObject(ns);
            Marshal.ReleaseComObject(session);
            return list.ToArray();
        }
        finally
        {
            if (app != null)
            {
                Marshal.ReleaseComObject(app);
            }
        }
    }

    /// <summary>
    /// Uses a newly created Outlook instance rather than attaching to a running one. Throws
    /// InvalidOperationException when the Outlook ProgID is not registered.
    /// </summary>
    public static List<OutlookCalendarFolder> GetAllCalendarFolders()
    {
        Type type = Type.GetTypeFromProgID("Outlook.Application");
        if (type == null)
        {
            throw new InvalidOperationException("Could not find Outlook COM class.");
        }
        object app = Activator.CreateInstance(type);
        try
        {
            object ns = InvokeMethod(app, StringResources.GetString(21088), BindingFlags.GetProperty);
            object root = InvokeMethod(ns, "DefaultStore", BindingFlags.GetProperty);
            List<OutlookCalendarFolder> result = new();
            // Starts at depth 0 with an empty path prefix. Found calendars are added to result in
            // traversal order.
            AddCalendarFolders(result, "", root, 0);
            Marshal.ReleaseComObject(ns);
            Marshal.ReleaseComObject(root);
            return result;
        }
        finally
        {
            if (app != null)
            {
                Marshal.ReleaseComObject(app);
            }
        }
    }

    /// <summary>
    /// Visits each child of folder in turn. Calendar folders (item type 1) are added with a
    /// slash-joined path name.
    /// </summary>
    private static void AddCalendarFolders(List<OutlookCalendarFolder> list, string name, object folder, int depth)
    {
        object subFolder = InvokeMethod(folder, StringResources.GetString(21008), BindingFlags.InvokeMethod);
        while (subFolder != null)
        {

            try
            {
                object defaultItemType = InvokeMethod(subFolder, "DefaultItemType", BindingFlags.GetProperty);
                object folderName = InvokeMethod(subFolder, "Name", BindingFlags.GetProperty);
                // The path names only the folder itself at the top level. Below that it is the
                // parent path plus "/" and the name, for example "Calendar/Team".
                if ((int)defaultItemType == 1) //Calendar
                {
                    object id = InvokeMethod(subFolder, "EntryID", BindingFlags.GetProperty);

                    list.Add(new OutlookCalendarFolder
                    {
                        Name = string.IsNullOrEmpty(name) ? folderName.ToString() : name + "/" + folderName,
                        Id = id.ToString()
                    });
                }

                object subFolders = InvokeMethod(subFolder, "Folders", BindingFlags.GetProperty);
                // Calendar folders are always descended. Other folders are descended only at
                // depths 0 and 1, so a non-calendar folder at depth 2 is not searched.
                if ((int)defaultItemType == 1 || depth <= 1)
                {
                    AddCalendarFolders(list, string.IsNullOrEmpty(name) ? folderName.ToString() : name + "/" + folderName, subFolders, depth + 1);
                }

                Marshal.ReleaseComObject(subFolders);
            }
            catch (Exception e)
            {
                // A failure on one folder is logged and does not stop the walk over its siblings.
                ApplicationLog.WriteError(e);
            }
            finally
            {
                Marshal.ReleaseComObject(subFolder);
                // Advancing in finally keeps the loop moving after an error. The loop ends when
                // GetNext returns null.
                subFolder = InvokeMethod(folder, "GetNext", BindingFlags.InvokeMethod);
            }
        }
    }

    /// <summary>
    /// Calls a COM member by name with the given binding kind and arguments through reflection. A
    /// null target throws a NullReferenceException before any call is made.
    /// </summary>
    private static object InvokeMethod(object target, string methodName, BindingFlags flags, params object[] parameters)
    {
        return target.GetType().InvokeMember(methodName, flags, null, target, parameters);
    }

    #endregion
}
