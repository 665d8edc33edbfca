/*
 * Holds one conduit run's values as a bindable row: a run id, length and size text, ten generic
 * string parameters, an angle, a bend count and two selection flags. Each public property reads
 * and writes a private backing member and raises PropertyChanged with its own name only when the
 * new value differs from the stored one. A bound view therefore refreshes on real edits, and
 * assigning the same value again raises nothing. String values start as empty strings and numbers
 * at zero, so a fresh row shows no null text.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.Models
{
  public class ConduitRunData : INotifyPropertyChanged
  {
    /// <summary>
    /// Backing members are private auto-properties that only hold the value and raise nothing, so
    /// code in this class that writes them directly bypasses PropertyChanged.
    /// </summary>
    private string _ConduitRunLength { get; set; } = string.Empty;

    private string _ConduitSize { get; set; } = string.Empty;

    private string _ConduitParam01 { get; set; } = string.Empty;

    private string _ConduitParam02 { get; set; } = string.Empty;

    private string _ConduitParam03 { get; set; } = string.Empty;

    private string _ConduitParam04 { get; set; } = string.Empty;

    private string _ConduitParam05 { get; set; } = string.Empty;

    private string _ConduitParam06 { get; set; } = string.Empty;

    private string _ConduitParam07 { get; set; } = string.Empty;

    private string _ConduitParam08 { get; set; } = string.Empty;

    private string _ConduitParam09 { get; set; } = string.Empty;

    private string _ConduitParam10 { get; set; } = string.Empty;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling member's name only when no argument is given; every
    /// setter here passes its name as a literal, so renaming a property means updating that string
    /// too, or listeners hear the old name.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      // With no subscribers the event is null and nothing is raised.
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }



    /// <summary>
    /// Nullable, so it holds a third state besides true and false.
    /// </summary>
    private bool? _isAllSelected;
    public bool? IsAllSelected
    {
      get { return _isAllSelected; }
      set
      {
        // For bool? the comparison is lifted: null equals null and differs from both true and
        // false, so moving into or out of null notifies.
        if (value != _isAllSelected)
        {
          _isAllSelected = value;
          NotifyPropertyChanged("IsAllSelected");
        }
      }
    }

    private bool _Selected { get; set; }

    public bool Selected
    {
      get { return _Selected; }
      set
      {
        if (value != _Selected)
        {
          _Selected = value;
          NotifyPropertyChanged("Selected");
        }
      }
    }



    private int _RunId { get; set; }

    public int RunId
    {
      get { return _RunId; }
      set
      {
        if (value != _RunId)
        {
          _RunId = value;
          NotifyPropertyChanged("RunId");
        }
      }
    }


    /// <summary>
    /// The length is kept as text and not parsed, so whatever format the caller supplies is stored
    /// as given.
    /// </summary>
    public string ConduitRunLength
    {
      get { return _ConduitRunLength; }
      set
      {
        if (value != _ConduitRunLength)
        {
          _ConduitRunLength = value;
          NotifyPropertyChanged("ConduitRunLength");
        }
      }
    }


    public string ConduitSize
    {
      get { return _ConduitSize; }
      set
      {
        if (value != _ConduitSize)
        {
          _ConduitSize = value;
          NotifyPropertyChanged("ConduitSize");
        }
      }
    }


    /// <summary>
    /// ConduitParam01 through ConduitParam10 share this pattern: strings compare by value, so
    /// assigning an equal string from another source does not notify, while switching between null
    /// and an empty string does.
    /// </summary>
    public string ConduitParam01
    {
      get { return _ConduitParam01; }
      set
      {
        if (value != _ConduitParam01)
        {
          _ConduitParam01 = value;
          NotifyPropertyChanged("ConduitParam01");
        }
      }
    }


    public string ConduitParam02
    {
      get { return _ConduitParam02; }
      set
      {
        if (value != _ConduitParam02)
        {
          _ConduitParam02 = value;
          NotifyPropertyChanged("ConduitParam02");
        }
      }
    }

    public string ConduitParam03
    {
      get { return _ConduitParam03; }
      set
      {
        if (value != _ConduitParam03)
        {
          _ConduitParam03 = value;
          NotifyPropertyChanged("ConduitParam03");
        }
      }
    }


    public string ConduitParam04
    {
      get { return _ConduitParam04; }
      set
      {
        if (value != _ConduitParam04)
        {
          _ConduitParam04 = value;
          NotifyPropertyChanged("ConduitParam04");
        }
      }
    }


    public string ConduitParam05
    {
      get { return _ConduitParam05; }
      set
      {
        if (value != _ConduitParam05)
        {
          _ConduitParam05 = value;
          NotifyPropertyChanged("ConduitParam05");
        }
      }
    }


    public string ConduitParam06
    {
      get { return _ConduitParam06; }
      set
      {
        if (value != _ConduitParam06)
        {
          _ConduitParam06 = value;
          NotifyPropertyChanged("ConduitParam06");
        }
      }
    }

    public string ConduitParam07
    {
      get { return _ConduitParam07; }
      set
      {
        if (value != _ConduitParam07)
        {
          _ConduitParam07 = value;
          NotifyPropertyChanged("ConduitParam07");
        }
      }
    }

    public string ConduitParam08
    {
      get { return _ConduitParam08; }
      set
      {
        if (value != _ConduitParam08)
        {
          _ConduitParam08 = value;
          NotifyPropertyChanged("ConduitParam08");
        }
      }
    }


    public string ConduitParam09
    {
      get { return _ConduitParam09; }
      set
      {
        if (value != _ConduitParam09)
        {
          _ConduitParam09 = value;
          NotifyPropertyChanged("ConduitParam09");
        }
      }
    }


    public string ConduitParam10
    {
      get { return _ConduitParam10; }
      set
      {
        if (value != _ConduitParam10)
        {
          _ConduitParam10 = value;
          NotifyPropertyChanged("ConduitParam10");
        }
      }
    }


    /// <summary>
    /// Angle and BendCount start at zero; their setters accept any integer, negative included, with
    /// no range check.
    /// </summary>
    private int _Angle { get; set; }
    public int Angle
    {
      get { return _Angle; }
      set
      {
        if (value != _Angle)
        {
          _Angle = value;
          NotifyPropertyChanged("Angle");
        }
      }
    }

    private int _BendCount { get; set; }

    public int BendCount
    {
      get { return _BendCount; }
      set
      {
        if (value != _BendCount)
        {
          _BendCount = value;
          NotifyPropertyChanged("BendCount");
        }
      }
    }

  }
}
