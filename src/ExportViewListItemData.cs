/*
 * Holds one row of a WPF list of views as a bindable model: each property setter stores its value
 * and raises PropertyChanged with that property's name so bound controls refresh. The name colour
 * and font weight start from the static default pair (blue, normal), while the static active pair
 * (black, extra bold) is there for callers to assign.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Addin.ExportViewSelector
{
  internal  class ExportViewListItemData : INotifyPropertyChanged
  {
    /// <summary>
    /// Instance fields copy these statics when an item is constructed, so reassigning a static
    /// affects only items created afterwards.
    /// </summary>
    public static Brush _defaultViewNameColor = Brushes.Blue;
    public static Brush _activeViewNameColor = Brushes.Black;

    public static FontWeight _defaultViewNameFontWeight = FontWeights.Normal;
    public static FontWeight _activeViewNameFontWeight = FontWeights.ExtraBold;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Starts at the enum's zero value until ViewType is set.
    /// </summary>
    ViewType mViewType=default(ViewType);

    bool mIncluded=false;
    public bool Included
    {
      get { return mIncluded; }
      set { mIncluded = value; EmitPropertyChanged("Included"); }
    }

    string mTypeIconUri = string.Empty;
    public string TypeIconUri
    {
      get { return mTypeIconUri; }
      set { mTypeIconUri = value; EmitPropertyChanged("TypeIconUri"); }
    }

    string mViewName = string.Empty;
    public string ViewName
    {
      get { return mViewName; }
      set { mViewName = value; EmitPropertyChanged("ViewName"); }
    }

    Brush mViewNameColor = _defaultViewNameColor;
    public Brush ViewNameColor
    {
      get { return mViewNameColor; }
      set { mViewNameColor = value; EmitPropertyChanged("ViewNameColor"); }
    }

    FontWeight mViewNameFontWeight = _defaultViewNameFontWeight;
    public FontWeight ViewNameFontWeight
    {
      get { return mViewNameFontWeight; }
      set { mViewNameFontWeight = value; EmitPropertyChanged("ViewNameFontWeight"); }
    }

    ElementId mId;
    public ElementId Id
    {
      get { return mId; }
      set { mId = value; EmitPropertyChanged("Id"); }
    }

    View mView;
    public View View
    {
      get { return mView; }
      set { mView = value; EmitPropertyChanged("View"); }
    }

    bool mVisible = false;
    public bool Visible
    {
      get { return mVisible; }
      set
      {
        // Unlike the other setters, which notify on every assignment, this one raises
        // PropertyChanged only when the value actually changes.
        if (mVisible == value)
          return;
        mVisible = value;
        EmitPropertyChanged("Visible");
      }
    }

    public ViewType ViewType
    {
      get { return mViewType; }
      set { mViewType = value; EmitPropertyChanged("ViewType"); }
    }

    bool mModifiable = false;
    public bool Modifiable
    {
      get { return mModifiable; }
      set { mModifiable = value; EmitPropertyChanged("Modifiable"); }
    }

    /// <summary>
    /// With no subscribers, setting a property just stores the value. The string passed must match
    /// the property name exactly, or bindings will not refresh.
    /// </summary>
    void EmitPropertyChanged(string property)
    {
      if (null != PropertyChanged)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(property));
      }
    }
  }
}
