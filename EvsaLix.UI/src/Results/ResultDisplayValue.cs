using System.ComponentModel;
using System.Runtime.CompilerServices;
using EvsaLix.Results;

namespace EvsaLix.UI.Results
{
  /// <summary>
  ///   Generic class to be consumed by an IResultDisplay implementation as its Value property.
  ///   This provides the connection between the result value and the UI.  It maintains a value and result in order to display
  ///   Pass/Fail information on the UI.
  /// </summary>
  public sealed class ResultDisplayValue : INotifyPropertyChanged
  {
    /// <summary>
    ///   Standard constructor.  Use when creating non-empty values.
    /// </summary>
    /// <param name="value">The string to display.</param>
    /// <param name="passFailResult">The Pass/Fail State to show for this value.</param>
    /// <param name="failureMessage">The message to show if this value failed specification.</param>
    public ResultDisplayValue(string value,
                              PassFail passFailResult,
                              string failureMessage = null)
    {
      // These assignments go through the setters and raise PropertyChanged, but no handler can be
      // attached yet, so no subscriber ever sees them.
      Value = value;
      PassFailResult = passFailResult;
      FailureMessage = failureMessage;
    }

    /// <summary>
    ///   Standard constructor.  Use when creating non-empty values.
    /// </summary>
    /// <param name="value">The string to display.</param>
    public ResultDisplayValue(string value) : this(value, PassFail.NotSet) { }


    /// <summary>
    ///   Alternate constructor.  Use when creating empty values.
    /// </summary>
    /// <param name="value">The string to display.  This will be helpful reason to explain why the value is empty.</param>
    /// <param name="isEmpty">True if the value needs to be tagged as empty.</param>
    private ResultDisplayValue(string value, bool isEmpty) : this(value, PassFail.NotSet)
    {
      // This private constructor is the only place IsEmpty is set; both public constructors leave
      // it false.
      IsEmpty = isEmpty;
    }


    /// <summary>
    ///   True when this value is empty.  Allows subscribers to this instance to easily react differently to empty values.
    /// </summary>
    public bool IsEmpty { get; }

    private string _value;

    /// <summary>
    ///   The string value to display.
    /// </summary>
    public string Value
    {
      get => _value;
      set
      {
        // Only a null-to-null assignment is skipped. Any non-null assignment raises
        // PropertyChanged, even when it is the same string.
        if ((_value == null) && (value == null)) { return; }

        _value = value;
        OnPropertyChanged();
      }
    }


    private PassFail _passFailResult;

    /// <summary>
    ///   The Pass Fail state for this value.
    /// </summary>
    public PassFail PassFailResult
    {
      get => _passFailResult;
      set
      {
        // Enum values compare by value, so assigning the current state again raises nothing.
        if (value == _passFailResult) { return; }

        _passFailResult = value;
        OnPropertyChanged();
      }
    }


    private string _failureMessage;

    /// <summary>
    ///   Message to show when this value's PassFailState is Fail.
    ///   Could potentially show higher resolution information or explain why it failed.
    /// </summary>
    public string FailureMessage
    {
      get => _failureMessage;
      set
      {
        // Same rule as Value: only null-to-null is skipped, and every non-null assignment
        // notifies.
        if ((_failureMessage == null) && (value == null)) { return; }

        _failureMessage = value;
        OnPropertyChanged();
      }
    }


    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    ///   Simply show the value's string.
    /// </summary>
    /// <returns>The string value.</returns>
    public override string ToString() { return Value; }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // With no subscribers the null-conditional call does nothing. The property name comes from
      // CallerMemberName, e.g. "Value".
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
