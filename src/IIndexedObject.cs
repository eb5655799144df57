/// <summary>
/// Gives an object a readable and writable integer index.
/// </summary>
public interface IIndexedObject {
	int Index { get; set; }
}
