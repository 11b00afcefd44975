namespace Dalrazo.Tests.Otro;

/// <summary>
/// Named as Dalrazo.Tests.Info, in another namespace.
/// </summary>
public class Info
{
    public bool C { get; set; }
}
