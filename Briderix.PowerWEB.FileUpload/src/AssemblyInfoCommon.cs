using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

[assembly: CLSCompliant(true)]
[assembly: AllowPartiallyTrustedCallers()]
[assembly: PermissionSet(SecurityAction.RequestMinimum, Unrestricted = true)]
[assembly: SecurityPermissionAttribute(SecurityAction.RequestMinimum, UnmanagedCode = true)]
[assembly: SecurityTransparent()]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.3.0.0")]

#if DEBUG
[assembly: AssemblyDescription("(Debug Build)")]
#else
[assembly: AssemblyDescription("")]
#endif
[assembly: AssemblyCompany("Briderix Communications")]
[assembly: AssemblyProduct("PowerWEB File Upload for ASP.NET")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
