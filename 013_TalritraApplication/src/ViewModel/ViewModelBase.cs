/*
 * Base for window view models: adds the abstract Result and Title members to the property-change
 * support that PropertyChangedBase provides.
 */
using Talritra.Application.Interfaces;

namespace Talritra.Application.ViewModel
{
  /// <summary>
  /// Base Class for Windows View Models 
  /// </summary>
  public abstract class ViewModelBase : PropertyChangedBase, IViewModelBase
  {
    #region constructor

    protected ViewModelBase() : base()
    {
    }
    #endregion

    #region IViewModelBase
    public abstract object Result { get; }
    public abstract string Title { get; }
    #endregion
  }
}
