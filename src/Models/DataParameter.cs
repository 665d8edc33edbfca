/*
 * Bindable description of one data column: its header text, its value, and flags marking it
 * updateable, an identifier, a key or hidden. Each setter stores the new value and raises
 * PropertyChanged with its property name only when the value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.Models
{
  public class DataParameter : INotifyPropertyChanged
  {
    /// <summary>
    /// Header and value start empty rather than null, and the four flags start false.
    /// </summary>
    private string _columnHeader { get; set; } = string.Empty;

    private string _dataParameter { get; set; } = string.Empty;

    private bool _updateable { get; set; }

    private bool _identifier { get; set; }

    private bool _key { get; set; }

    private bool _hide { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }


    public string ColumnHeader
    {
      get { return _columnHeader; }
      set
      {
        if (value != _columnHeader)
        {
          _columnHeader = value;
          NotifyPropertyChanged("ColumnHeader");
        }
      }
    }


    /// <summary>
    /// Value is stored in _dataParameter, but the notification carries the public name Value, so
    /// bindings to Value refresh.
    /// </summary>
    public string Value
    {
      get { return _dataParameter; }
      set
      {
        if (value != _dataParameter)
        {
          _dataParameter = value;
          NotifyPropertyChanged("Value");
        }
      }
    }


    public bool Updateable
    {
      get { return _updateable; }
      set
      {
        if (value != _updateable)
        {
          _updateable = value;
          NotifyPropertyChanged("Updateable");
        }
      }
    }


    public bool Identifier
    {
      get { return _identifier; }
      set
      {
        if (value != _identifier)
        {
          _identifier = value;
          NotifyPropertyChanged("Identifier");
        }
      }
    }


    public bool Key
    {
      get { return _key; }
      set
      {
        if (value != _key)
        {
          _key = value;
          NotifyPropertyChanged("Key");
        }
      }
    }


    public bool Hide
    {
      get { return _hide; }
      set
      {
        if (value != _hide)
        {
          _hide = value;
          NotifyPropertyChanged("Hide");
        }
      }
    }

  }
}
