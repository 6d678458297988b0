namespace Jallavik.Directory.DynamicsBC
{
    /// <summary>
    /// Created by the configuration's queries; it holds nothing.
    /// </summary>
    internal class DynamicsBCList
    {
    }
}
