/*
 * 011's copy of 008's ControlReflection, under this library's namespace and enum types.
 *
 * Reads and writes well-known properties and methods on any control through reflection, looking
 * each member up by name on the control's runtime type. Each accessor does nothing or returns a
 * default when the member is absent, so callers may get null, false, AutoDetect or NotSet either
 * because that is the value or because the control has no such member. Three shared static lists
 * cache the assembly-qualified names of types already found to implement a given interface.
 * Type-name matching lets callers branch on a control's class name alone.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Reflection;

namespace FileUploadHelpers
{
	internal class ControlReflection
	{    
		/// <summary>
		/// True when the type's full name ends with '.' plus typeName or contains it as a whole
		/// dotted segment. For example, 'LiveControls.LiveCheckBoxList' does not match
		/// 'LiveCheckBox', because the text must be preceded by a dot and end the name or be
		/// followed by one. A type with no namespace never matches.
		/// </summary>
		internal static bool TypeNameMatches(Object target, String typeName) 
		{
			String fullName = target.GetType().FullName;
			if(fullName.EndsWith("."+typeName)) return true;
			if(fullName.IndexOf("."+typeName+".")>-1) return true;
			return false;
		}

		/// <summary>
		/// Shared for the life of the application domain, and entries are never removed. A hit
		/// skips the interface scan. Negative results are not stored, so a type that does not match
		/// is scanned again on every call.
		/// </summary>
		internal static System.Collections.ArrayList LiveControlTypeCache = ArrayList.Synchronized(new ArrayList());
		internal static System.Collections.ArrayList LiveWebControlTypeCache = ArrayList.Synchronized(new ArrayList());
		internal static System.Collections.ArrayList LiveCallbackTypeCache = ArrayList.Synchronized(new ArrayList());

		/// <summary>
		/// GetProperty throws AmbiguousMatchException if more than one public property has this
		/// name, and SetValue throws if the property is read-only or the value's type does not fit.
		/// </summary>
		internal static void SetCallbackType(Control control, Briderix.PowerWEB.FileUpload.CallbackType value) 
		{
			PropertyInfo property = control.GetType().GetProperty("CallbackType");
			if(property==null) return;
			property.SetValue(control, value, null);
		}
		internal static Briderix.PowerWEB.FileUpload.CallbackType GetCallbackType(Control control)
		{
			PropertyInfo property = control.GetType().GetProperty("CallbackType");
			// A control without the property reports AutoDetect, so callers cannot tell a missing
			// property from an explicit AutoDetect value.
			if(property==null) return Briderix.PowerWEB.FileUpload.CallbackType.AutoDetect;
			return (Briderix.PowerWEB.FileUpload.CallbackType)property.GetValue(control, null);
		}

		internal static void SetIsCallback(Control control,bool value) 
		{
			PropertyInfo property = control.GetType().GetProperty("IsCallback");
			if(property==null) return;
			property.SetValue(control, value, null);
		}
		internal static bool GetIsCallback(Control control)
		{
			PropertyInfo property = control.GetType().GetProperty("IsCallback");
			if(property==null) return false;
			return (bool)property.GetValue(control, null);
		}

		internal static void SetIsLive(Control control,bool value) 
		{
			PropertyInfo property = control.GetType().GetProperty("IsLive");
			if(property==null) return;
			property.SetValue(control, value, null);
		}
		internal static bool GetIsLive(Control control)
		{
			PropertyInfo property = control.GetType().GetProperty("IsLive");
			if(property==null) return false;
			return (bool)property.GetValue(control, null);
		}

		
		internal static void SetBrowserType(Control control,Briderix.PowerWEB.FileUpload.BrowserType value) 
		{
			PropertyInfo property = control.GetType().GetProperty("BrowserType");
			if(property==null) return;
			property.SetValue(control, value, null);
		}
		internal static Briderix.PowerWEB.FileUpload.BrowserType GetBrowserType(Control control)
		{
			PropertyInfo property = control.GetType().GetProperty("BrowserType");
			if(property==null) return Briderix.PowerWEB.FileUpload.BrowserType.NotSet;
			return (Briderix.PowerWEB.FileUpload.BrowserType)property.GetValue(control, null);
		}
		
		internal static void SetDebug(Control control,bool value) 
		{
			PropertyInfo property = control.GetType().GetProperty("Debug");
			if(property==null) return;
			property.SetValue(control, value, null);
		}
		internal static bool GetDebug(Control control)
		{
			PropertyInfo property = control.GetType().GetProperty("Debug");
			if(property==null) return false;
			return (bool)property.GetValue(control, null);
		}

		internal static void SetTag(Control control,Object value) 
		{
			PropertyInfo property = control.GetType().GetProperty("Tag");
			if(property==null) return;
			property.SetValue(control, value, null);
		}
		internal static Object GetTag(Control control)
		{
			PropertyInfo property = control.GetType().GetProperty("Tag");
			// The PropertyInfo is null on this path, so the method returns null.
			if(property==null) return property;
			return property.GetValue(control, null);
		}

		internal static StringWriter GetBufferedScript(Control control)
		{
			PropertyInfo property = control.GetType().GetProperty("BufferedScript");
			if(property==null) return null;
			// The cast throws InvalidCastException when BufferedScript holds something other than
			// a StringWriter.
			return (StringWriter)property.GetValue(control, null);
		}
		internal static Object InvokeGetViewState(Control control)
		{
			MethodInfo method = control.GetType().GetMethod("GetViewState");
			if(method==null) return method;
			// Invoke passes no arguments, so a GetViewState method that takes parameters causes an
			// exception here rather than a null result.
			return method.Invoke(control, null);
		}
		internal static String InvokeGetScriptObjectReference(Control control)
		{
			MethodInfo method = control.GetType().GetMethod("GetScriptObjectReference");
			if(method==null) return null;
			return (string)method.Invoke(control,null);
		}
		internal static String InvokeGetScriptStyleReference(Control control)
		{
			MethodInfo method = control.GetType().GetMethod("GetScriptStyleReference");
			if(method==null) return null;
			return (string)method.Invoke(control,null);
		}
		internal static String InvokeGetScript(Control control)
		{
			MethodInfo method = control.GetType().GetMethod("GetScript");
			if(method==null) return null;
			return (string)method.Invoke(control,null);
		}

		/// <summary>
		/// These casts require every ILiveControl implementer to be a Control; any other
		/// implementer throws InvalidCastException.
		/// </summary>
		internal static bool IsLiveControl(Briderix.PowerWEB.FileUpload.ILiveControl control) {return ImplementsLiveControl((Control)control);}
		internal static bool IsLiveCallbackHandler(Briderix.PowerWEB.FileUpload.ILiveControl control) {return ImplementsLiveCallbackHandler((Control)control);}
		internal static bool IsLiveWebControl(Briderix.PowerWEB.FileUpload.ILiveControl control) {return ImplementsLiveWebControl((Control)control);}

		/// <summary>
		/// Interfaces are matched by the text of their full names rather than by type identity. Any
		/// interface whose name contains both the namespace text and 'ILiveControl' qualifies,
		/// whichever assembly defines it. A null control throws here.
		/// </summary>
		internal static bool ImplementsLiveControl(Control control)
		{
			String typeName = control.GetType().AssemblyQualifiedName;
			if(LiveControlTypeCache.Contains(typeName)) return true;
			Type[] interfaces = control.GetType().GetInterfaces();
			foreach(Type iface in interfaces)
			{
				if(iface.FullName.IndexOf("Briderix.PowerWEB")>-1)
					if(iface.FullName.IndexOf("ILiveControl")>-1)
					{
						LiveControlTypeCache.Add(typeName);
						return true;
					}
			}
			return false;
		}
		
		internal static bool ImplementsLiveCallbackHandler(Control control)
		{
			// Unlike the other two checks, a null control yields false instead of throwing.
			if(control==null) return false;
			String typeName = control.GetType().AssemblyQualifiedName;
			if(LiveCallbackTypeCache.Contains(typeName)) return true;
			Type[] interfaces = control.GetType().GetInterfaces();
			foreach(Type iface in interfaces)
			{
				if(iface.FullName.IndexOf("Briderix.PowerWEB")>-1)
					if(iface.FullName.IndexOf("ILiveCallbackHandler")>-1)
					{
						LiveCallbackTypeCache.Add(typeName);
						return true;
					}
			}
			return false;
		}
		
		/// <summary>
		/// True for the page's ASP.NET web controls (the validators, buttons and live controls that
		/// CollectControls gathers under its validators flag); false for HTML controls, literal
		/// text and other containers, which it gathers as the others. Its callers read the first
		/// group for validation ids, visibility and each live control's callback script.
		/// </summary>
		internal static bool IsControlASPValidator(Control control)
		{
			return control is WebControl;
		}

		internal static bool ImplementsLiveWebControl(Control control)
		{
			String typeName = control.GetType().AssemblyQualifiedName;
			if(LiveWebControlTypeCache.Contains(typeName)) return true;
			Type[] interfaces = control.GetType().GetInterfaces();
			foreach(Type iface in interfaces)
			{
				if(iface.FullName.IndexOf("Briderix.PowerWEB")>-1)
					if(iface.FullName.IndexOf("ILiveWebControl")>-1)
					{
						LiveWebControlTypeCache.Add(typeName);
						return true;
					}
			}
			return false;
		}
	}
}
