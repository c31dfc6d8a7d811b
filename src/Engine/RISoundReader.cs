#region using...


#endregion

namespace Cyneren.Nerdkill.Engine
{
  /// <summary>
  /// Reads the sample data of one sound clip, as the sound player mixes it.
  /// </summary>
  public interface RISoundReader
  {
    #region methods

    int
    Size();

    /// <summary>
    /// Reads byte_size bytes from byte_offset of the sample data into destination.
    /// </summary>
    bool
    Read(byte[] destination, int byte_offset, int byte_size);

    #endregion
  }
}
