/*
 * Holds one calendar row for a wizard list and raises PropertyChanged only when a setter receives
 * a value different from the stored one. The property name passed with each event is fetched
 * through StringLookup.GetString.
 */
#nullable disable
using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
  public class GoogleCalendarListItem : INotifyPropertyChanged
  {
    private bool isChecked;
    private string id;
    private string summary;
    private SolidColorBrush backgroundColor;
    private string description;

    public bool IsChecked
    {
      get => this.isChecked;
      set
      {
        // Re-setting the same checked state returns here, so bound views see no event.
        if (this.isChecked == value)
          return;
        this.isChecked = value;
        this.OnPropertyChanged(StringLookup.GetString(15626));
      }
    }

    public string Id
    {
      get => this.id;
      set
      {
        if (this.id == value)
          return;
        this.id = value;
        this.OnPropertyChanged(StringLookup.GetString(16246));
      }
    }

    public string Summary
    {
      get => this.summary;
      set
      {
        if (this.summary == value)
          return;
        this.summary = value;
        this.OnPropertyChanged(StringLookup.GetString(16198));
      }
    }

    public SolidColorBrush BackgroundColor
    {
      get => this.backgroundColor;
      set
      {
        // The brush is compared by reference, so a different brush instance with the same colour
        // still replaces the old one and raises the event.
        if (object.ReferenceEquals(this.backgroundColor, value))
          return;
        this.backgroundColor = value;
        this.OnPropertyChanged(StringLookup.GetString(16206));
      }
    }

    public string Description
    {
      get => this.description;
      set
      {
        if (this.description == value)
          return;
        this.description = value;
        this.OnPropertyChanged(StringLookup.GetString(16160));
      }
    }

    protected void OnPropertyChanged(string propertyName)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The empty initial handler lets the event be raised even when nothing has subscribed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };
  }
}
