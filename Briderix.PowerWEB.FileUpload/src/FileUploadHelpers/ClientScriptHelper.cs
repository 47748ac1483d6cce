/*
 * Registers client script, hidden fields and postback needs for a control in whatever way the
 * running framework offers. Initialize runs once under a lock. On a runtime whose major version is
 * above 1, and when the ScriptManager type can be loaded, it binds that type's static registration
 * methods by reflection. Each public method calls Initialize first, then uses a bound method if
 * there is one. Otherwise it uses the page's ClientScript object found by reflection, and only
 * when the page has no such property does it fall back to the older Page methods.
 */
using System;
using System.Reflection;
using System.Web.UI;

namespace FileUploadHelpers {
	internal class ClientScriptHelper
	{
		/// <summary>
		/// Every call takes this lock and initialized is checked inside it, so the lookups run once
		/// per application domain.
		/// </summary>
		private static readonly object syncRoot = new object();
		private static bool initialized = false;
		/// <summary>
		/// Each field stays null when its method is not found, which sends callers down the
		/// fallback paths.
		/// </summary>
		private static MethodInfo registerClientScriptBlockMethod = null;
		private static MethodInfo registerStartupScriptMethod = null;
		private static MethodInfo registerHiddenFieldMethod = null;
		
		// Mono's ScriptManager registers nothing when the page has none, where .NET falls back to the page's own
		// ClientScript; under Mono the page's ClientScript is used directly.
		private static bool useScriptManager = Type.GetType("Mono.Runtime") == null;
		
		private static void Initialize()
		{
			lock (syncRoot)
			{
				if (!initialized)
				{
					Type scriptManagerType = null;
					try
					{
						// A failed load throws, because throwOnError is true, and is swallowed,
						// leaving scriptManagerType null so no method is bound.
						if (Environment.Version.Major > 1)
						{
							scriptManagerType = Type.GetType("System.Web.UI.ScriptManager, System.Web.Extensions, Version=1.0.61025.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true);
						}
					}
					catch {}

					if (useScriptManager && scriptManagerType != null)
					{
						//RegisterClientScriptBlock(Control, Type, string, string, bool)
						registerClientScriptBlockMethod = scriptManagerType.GetMethod(
							"RegisterClientScriptBlock", 
							new Type[]{typeof(System.Web.UI.Control), typeof(Type), typeof(string), typeof(string), typeof(bool)});

						//StartUpScript for .NET 2.0
						//RegisterStartUpScript(Control, Type, string, string, bool)
						registerStartupScriptMethod = scriptManagerType.GetMethod(
							"RegisterStartupScript", 
							new Type[]{typeof(System.Web.UI.Control), typeof(Type), typeof(string), typeof(string), typeof(bool)});

						//hidden field
						registerHiddenFieldMethod = scriptManagerType.GetMethod(
									"RegisterHiddenField", 
									new Type[] {typeof(System.Web.UI.Control), typeof(string), typeof(string)});
					}
					
					// Set even when nothing was found, so a failed lookup is never retried.
					initialized = true;
				}
			}
		}
		
		public static void RegisterClientScriptBlock(Control control, String key, String script)
		{
			Initialize();
			
			if (registerClientScriptBlockMethod != null)
			{
				// On this path a null or blank script is skipped; the page fallback below passes
				// the script on unchanged.
				if (script != null && script.Trim() != "")
				{
					// Invoked as a static method with a null target, using the control's type to
					// scope the key and false for adding script tags.
					registerClientScriptBlockMethod.Invoke(null, new Object[] {control, control.GetType(), key, script, false});
				}
			}
			else
			{
				control.Page.RegisterClientScriptBlock(key, script);
			}			
		}

		//Page.RegisterStartupScript(key, script)
		public static void RegisterStartupScriptBlock(Control control, String key, String script)
		{
			Initialize();
			
			if (registerStartupScriptMethod != null)
			{
				if (script != null && script.Trim() != "")
				{
					// False for the script-tag flag means script must already contain its own
					// script element.
					registerStartupScriptMethod.Invoke(null, new Object[] {control, control.GetType(), key, script, false});
				}					
			}
			else
			{
                // When the page exposes ClientScript but the value is null or lacks a matching
                // RegisterStartupScript, nothing is registered and no fallback is tried.
                System.Reflection.PropertyInfo clientScriptProperty = control.Page.GetType().GetProperty("ClientScript");
                if (clientScriptProperty != null)
                {
                    object value = clientScriptProperty.GetValue(control.Page, null);
                    if (value != null)
                    {
                        MethodInfo registerStartupScript = clientScriptProperty.PropertyType.GetMethod("RegisterStartupScript",
                                    new Type[] { typeof(Type), typeof(string), typeof(string), typeof(bool) });

                        if (registerStartupScript != null)
                        {
                            registerStartupScript.Invoke(value, new Object[] { control.GetType(), key, script, false });
                        }
                    }
                }
                else
                {
                    control.Page.RegisterStartupScript(key, script);
                }				
			}			
		}

		public static void RegisterHiddenFieldScript(Control control, string key, string value)
		{
			Initialize();
			
			// The ScriptManager path returns at once and skips the page fallbacks.
			if (registerHiddenFieldMethod != null)
			{
				registerHiddenFieldMethod.Invoke(null, new Object[] {control, key, value});
				return;
			}
            // Same order as startup scripts: ClientScript by reflection first, and
            // Page.RegisterHiddenField only when the property does not exist.
            System.Reflection.PropertyInfo clientScriptProperty = control.Page.GetType().GetProperty("ClientScript");
            if (clientScriptProperty != null)
            {
                object clientScript = clientScriptProperty.GetValue(control.Page, null);
                if (clientScript != null)
                {
                    MethodInfo registerHiddenField = clientScriptProperty.PropertyType.GetMethod("RegisterHiddenField", new Type[] { typeof(string), typeof(string) });
                    if (registerHiddenField != null)
                    {
                        registerHiddenField.Invoke(clientScript, new Object[] { key, value });
                    }
                }
            }
            else
            {
                control.Page.RegisterHiddenField(key, value);
            }				
		}

		public static void RequirePostBack(Control control)
		{
			Initialize();
			
			// Adds the control to the page's list of controls needing postback processing; Page
			// requires such a control to implement IPostBackDataHandler.
			control.Page.RegisterRequiresPostBack(control);
		}
		
		public static bool IsClientScriptBlockRegistered(Control control, string key)
		{
			Initialize();
			
			// The query runs only while registerClientScriptBlockMethod is null; otherwise the
			// answer is false. It also returns false when ClientScript exists but the query method
			// cannot be found.
			if (registerClientScriptBlockMethod == null)
			{
                System.Reflection.PropertyInfo clientScriptProperty = control.Page.GetType().GetProperty("ClientScript");
                if (clientScriptProperty != null)
                {
                    object iafObject = clientScriptProperty.GetValue(control.Page, null);
                    if (iafObject != null)
                    {
                        MethodInfo iafMethod = iafObject.GetType().GetMethod("IsClientScriptBlockRegistered", new Type[] { typeof(string) });
                        if (iafMethod != null)
                        {
                            return (bool)iafMethod.Invoke(iafObject, new Object[] { key });
                        }
                    }
                }
                else
                {
                    return control.Page.IsClientScriptBlockRegistered(key);
                }				
			}

			return false;
		}
		
		
		public static bool IsStartupScriptRegistered(Control control, string key)
		{
			Initialize();
			
			// Gated on the same field as the block check, so both queries follow one path.
			if (registerClientScriptBlockMethod == null)
			{
                System.Reflection.PropertyInfo clientScriptPI = control.Page.GetType().GetProperty("ClientScript");
                if (clientScriptPI != null)
                {
                    object iafObject = clientScriptPI.GetValue(control.Page, null);
                    if (iafObject != null)
                    {
                        MethodInfo iafMethod = iafObject.GetType().GetMethod("IsStartupScriptRegistered", new Type[] { typeof(string) });
                        if (iafMethod != null)
                        {
                            return (bool)iafMethod.Invoke(iafObject, new Object[] { key });
                        }
                    }
                }
                else
                {
                    return control.Page.IsStartupScriptRegistered(key);
                }				
			}

			return false;
		}
	}
}
