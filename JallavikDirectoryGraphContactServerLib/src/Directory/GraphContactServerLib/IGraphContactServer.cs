using System.Runtime.InteropServices;

namespace Jallavik.Directory.GraphContactServerLib
{
  /// <summary>
  /// COM interface of GraphContactServer; the host calls it through IContactSrv3.
  /// </summary>
  [ComVisible(true)]
  [Guid("0B7E2C5A-3F41-4D8B-9A6E-2C1D4F5B7E90")]
  public interface IGraphContactServer
  {
  }
}
