namespace Telephone
{
    /// <summary>
    /// PhoneWindow only declares a field of this type and never uses it.
    /// </summary>
    public class GraphicsControlHost
    {
    }
}
