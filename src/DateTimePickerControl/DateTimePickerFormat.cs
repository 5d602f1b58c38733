namespace BillQuickCE2009.DateTimePickerControl
{
  /// <summary>
  /// DateTimePicker Format
  /// </summary>
  public enum DateTimePickerFormat
  {
    /// <summary>
    /// Long shows the full date text, and Short shows the compact form.
    /// </summary>
    Long,
    Short
  };
}
