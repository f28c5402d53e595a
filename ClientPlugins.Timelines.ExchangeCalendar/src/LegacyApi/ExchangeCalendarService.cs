using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;
using Exchange365WS;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

// The legacy mailbox: an Exchange Web Services FindItem calendar view, signed in with the mailbox's password.
public static class ExchangeCalendarService
{
    private const string ServiceUrl = "https://outlook.office365.com/EWS/Exchange.asmx";
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
    private static readonly HttpClient HttpClient = new();

    public static IEnumerable<CalendarItemType> GetCalendarItems(string email, string password, DateTime from, DateTime to)
    {
        var envelope = new XElement(Soap + "Envelope",
            new XElement(Soap + "Header", new XElement(Types + "RequestServerVersion", new XAttribute("Version", "Exchange2013"))),
            new XElement(Soap + "Body",
                new XElement(Messages + "FindItem", new XAttribute("Traversal", "Shallow"),
                    new XElement(Messages + "ItemShape", new XElement(Types + "BaseShape", "AllProperties")),
                    new XElement(Messages + "CalendarView",
                        new XAttribute("StartDate", from.ToUniversalTime().ToString("o")),
                        new XAttribute("EndDate", to.ToUniversalTime().ToString("o"))),
                    new XElement(Messages + "ParentFolderIds",
                        new XElement(Types + "DistinguishedFolderId", new XAttribute("Id", "calendar"),
                            new XElement(Types + "Mailbox", new XElement(Types + "EmailAddress", email)))))));

        using var request = new HttpRequestMessage(HttpMethod.Post, ServiceUrl);
        request.Content = new StringContent(envelope.ToString(), Encoding.UTF8, "text/xml");
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(email + ":" + password)));
        using var response = HttpClient.Send(request);
        response.EnsureSuccessStatusCode();

        return XDocument.Load(response.Content.ReadAsStream())
            .Descendants(Types + "CalendarItem")
            .Select(item => new CalendarItemType
            {
                ItemId = new ItemIdType { Id = (string?)item.Element(Types + "ItemId")?.Attribute("Id") },
                Subject = (string?)item.Element(Types + "Subject"),
                Location = (string?)item.Element(Types + "Location"),
                Categories = item.Element(Types + "Categories")?.Elements(Types + "String").Select(c => c.Value).ToArray(),
                IsAllDayEvent = (bool?)item.Element(Types + "IsAllDayEvent") ?? false,
                Start = (DateTime)item.Element(Types + "Start")!,
                End = (DateTime)item.Element(Types + "End")!
            })
            .ToArray();
    }
}
