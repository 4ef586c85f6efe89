namespace LANNEVEL.BrariZo.AccessControl
{
	using System;
	using System.Xml.Serialization;

    /// <summary>
    /// This class is only here to generate integration documentation.
    /// </summary>
    /// <remarks>This is an empty class.</remarks>
    [Serializable]
    [XmlInclude(typeof(AccessControlModule))]
    [XmlInclude(typeof(AccessRequest))]
    [XmlInclude(typeof(AccessResult))]
    [XmlInclude(typeof(LANNEVEL.BrariZo.AccessControl.AccessControlSettings))]
    [XmlInclude(typeof(LANNEVEL.BrariZo.AccessControl.AspNetProviders.BrariZoMembershipProvider))]
	[CLSCompliant(true)]
    public class NamespaceDoc
    {
    }
}
