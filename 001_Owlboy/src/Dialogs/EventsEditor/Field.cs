namespace Owlboy.Dialogs.EventsEditor {
  /// <summary>
  /// Represents a function instruction's field
  /// </summary>
  public struct Field {
    public bool Split;
    public FieldType Type;
  }

  /// <summary>
  /// Represents the function instruction's types
  /// </summary>
  public enum FieldType {
    /// <summary>
    /// None is first, so it is the default Type of a new Field.
    /// </summary>
    None,
    Integer,
    String,
    Float
  };
}
