/// <summary>
/// Serialization helper for serialized type ObveLor.Core.Model.Security.SecurityDevice
/// </summary>

using System;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Map;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Collection;
using ObveLor.Core.Model.Constants;
using ObveLor.Core.Model.DataTypes;
using ObveLor.Core.Model.Entities;
using ObveLor.Core.Model.Jobs;
using ObveLor.Core.Model.Reflection;
using ObveLor.Core.Model.Roles;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Applets.ViewModel;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using Newtonsoft.Json;
using ObveLor.Core.Model.ReferenceTerms;
using Newtonsoft.Json.Serialization;
namespace ObveLor.Core.Model.Json.Formatter
{
    /// <summary>
    /// View model serializer.
    /// </summary>
    public class SecurityDeviceViewModelSerializer : IJsonViewModelTypeFormatter
    {
		
    	/// <summary>
    	/// Gets the type this formatter handles.
    	/// </summary>
    	public Type HandlesType { get { return typeof(Core.Model.Security.SecurityDevice); } }
    
    	/// <summary>
    	/// Model binder
    	/// </summary>
    	private ModelSerializationBinder m_binder = new ModelSerializationBinder();
    	
    	// Tracer
    	private Tracer m_tracer = Tracer.GetTracer(typeof(SecurityDeviceViewModelSerializer));
    
    	/// <summary>
    	/// To JSON
    	/// </summary>
    	public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
    	{
    		// The null check comes first so that the catch block can still call o.GetType() for
    		// its message.
    		if(o == null) 
    			throw new ArgumentNullException(nameof(o));
    
            Core.Model.Security.SecurityDevice hdata = null;
            Core.Applets.ViewModel.Json.JsonSerializationContext ctx = null;
            var cache = false;
    
    		try
    		{
    			// The explicit cast accepts SecurityDevice or any subclass of it. Any other
    			// IdentifiedData type raises InvalidCastException, which is logged and rethrown as
    			// an ArgumentException naming both types.
    			hdata = (Core.Model.Security.SecurityDevice)o;
    		}
    		catch(Exception e)
    		{
                // The caught exception reaches only the tracer. The ArgumentException thrown next
                // does not carry it as InnerException.
                m_tracer.TraceError("Casting Error: {0}", e);
    			throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(Core.Model.Security.SecurityDevice)}");
    		}
    		
    		// Create serialization context
    		if(context.ShouldSerialize("deviceSecret"))
    		{
    		
    		    // Every property below passes two gates: the context's ShouldSerialize filter and
    		    // a null check. A filtered or null value emits no property at all rather than a
    		    // JSON null. Properties go out in this fixed order, from "deviceSecret" through to
    		    // "id".
    		    if (hdata.DeviceSecret != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "deviceSecret", hdata.DeviceSecret, context, false);
    		    }
    		}
    		
    		if(context.ShouldSerialize("name"))
    		{
    		
    		    if (hdata.Name != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "name", hdata.Name, context, false);
    		    }
    		}
    		
    		if(context.ShouldSerialize("updatedTime"))
    		{
    		
    		    // The update time is written only in its string form, under "updatedTime".
    		    // Creation and obsoletion times below are written in both string and typed forms.
    		    if (hdata.UpdatedTimeXml != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "updatedTime", hdata.UpdatedTimeXml, context, false);
    		    }
    		}
    		
    		if(context.ShouldSerialize("updatedBy"))
    		{
    		
    		    // Only the key of the updating user is written. The same holds for "createdBy" and
    		    // "obsoletedBy", so referenced SecurityUser objects themselves never appear in
    		    // this output.
    		    if (hdata.UpdatedByKey != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "updatedBy", hdata.UpdatedByKey, context, false);
    		    }
    		}
    		
    		if(context.ShouldSerialize("creationTimeModel"))
    		{
    		    var creationTime = hdata.CreationTime;
    		
    		    if (hdata.CreationTime != null)
    		    {
    		
    		        // The typed CreationTime goes out as "creationTimeModel" and CreationTimeXml
    		        // as "creationTime". When both names pass ShouldSerialize, the output carries
    		        // both forms side by side.
    		        context.JsonContext.WritePropertyUtil(w, "creationTimeModel", hdata.CreationTime, context, false);
    		
    		    }
    		}
    		
    		if(context.ShouldSerialize("creationTime"))
    		{
    		
    		    if (hdata.CreationTimeXml != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "creationTime", hdata.CreationTimeXml, context, false);
    		    }
    		}
    		
    		if(context.ShouldSerialize("obsoletionTimeModel"))
    		{
    		
    		    // ObsoletionTime and ObsoletionTimeXml are null-checked separately, so either
    		    // obsoletion property can appear without the other.
    		    if (hdata.ObsoletionTime != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", hdata.ObsoletionTime, context, false);
    		    }
    		}
    		
    		if(context.ShouldSerialize("obsoletionTime"))
    		{
    		
    		    if (hdata.ObsoletionTimeXml != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "obsoletionTime", hdata.ObsoletionTimeXml, context, false);
    		    }
    		}
    		
    		if(context.ShouldSerialize("createdBy"))
    		{
    		
    		    if (hdata.CreatedByKey != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "createdBy", hdata.CreatedByKey, context, false);
    		    }
    		}
    		
    		if(context.ShouldSerialize("obsoletedBy"))
    		{
    		
    		    if (hdata.ObsoletedByKey != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "obsoletedBy", hdata.ObsoletedByKey, context, false);
    		    }
    		}
    		
    		if(context.ShouldSerialize("id"))
    		{
    		
    		    // The key is written last. Deserialize accepts properties in any order, so nothing
    		    // depends on "id" coming first.
    		    if (hdata.Key != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "id", hdata.Key, context, false);
    		    }
    		}
    		
    		// Adding to the cache requires three things: the cache flag, a LoadState other than
    		// None, and a non-null key. The caching service is looked up from
    		// ApplicationServiceContext on each call, and ?. skips the Add when no service is
    		// registered.
    		if(cache && hdata.LoadState != LoadState.None && hdata.Key != null) ((Core.Services.IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(Core.Services.IDataCachingService)))?.Add(hdata);
    	}
    
    	/// <summary>
    	/// Convert from JSON
    	/// </summary>
    	public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
    	{
    		// A new instance collects the values. Properties absent from the JSON, or read as
    		// null, keep whatever the constructor set.
    		SecurityDevice hdata = new SecurityDevice();
    
            // The loop ends at the EndObject whose depth equals startDepth. On a StartObject the
            // object's own depth is the target; otherwise the reader is taken to be one level
            // inside it, so one is subtracted. Example: a top-level object has braces at depth 0
            // and properties at depth 1, so a reader on a depth-1 token gives startDepth 0.
            int startDepth = r.Depth;
    		
            if (r.TokenType != JsonToken.StartObject)
                startDepth--;
            
    		// Each pass expects a PropertyName. Known names fill hdata, and unknown names have
    		// their values skipped with r.Skip(). The EndObject at startDepth returns the result,
    		// and any other token throws JsonSerializationException.
    		while(r.Read())
    		{
    			if(r.TokenType == JsonToken.PropertyName) // A property to be handled
    			{
    			    // For each matched name the reader first moves from the name onto its value.
    			    // ReadElementUtil then converts that value to the requested type under a child
    			    // context carrying the property name and hdata as parent.
    			    if("id".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("id", context.JsonContext, hdata, context));
                        // A null result leaves Key unchanged, so an explicit JSON null and a
                        // missing "id" have the same effect.
                        if (tvalue != null)
                            hdata.Key = (System.Guid?)tvalue;
    			    }	
    			    else
    			    if("obsoletedBy".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.ObsoletedByKey = (System.Guid?)tvalue;
    			    }	
    			    else
    			    if("createdBy".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("createdBy", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.CreatedByKey = (System.Guid?)tvalue;
    			    }	
    			    else
    			    if("obsoletedByModel".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	// Serialize writes only the "obsoletedBy" key, never "obsoletedByModel" or
    			    	// "createdByModel". On input, a full nested SecurityUser is accepted here
    			    	// and read through ReadElementUtil.
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Core.Model.Security.SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.ObsoletedBy = (Core.Model.Security.SecurityUser)tvalue;
    			    }	
    			    else
    			    if("createdByModel".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(Core.Model.Security.SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.CreatedBy = (Core.Model.Security.SecurityUser)tvalue;
    			    }	
    			    else
    			    if("obsoletionTime".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	// The string form and the typed form of each time arrive under different
    			    	// names and set different properties. If a name repeats, the later value
    			    	// overwrites the earlier one.
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.ObsoletionTimeXml = (string)tvalue;
    			    }	
    			    else
    			    if("obsoletionTimeModel".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.ObsoletionTime = (DateTimeOffset?)tvalue;
    			    }	
    			    else
    			    if("creationTime".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.CreationTimeXml = (string)tvalue;
    			    }	
    			    else
    			    if("creationTimeModel".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.CreationTime = (System.DateTimeOffset)tvalue;
    			    }	
    			    else
    			    if("updatedBy".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("updatedBy", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.UpdatedByKey = (System.Guid?)tvalue;
    			    }	
    			    else
    			    if("updatedTime".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("updatedTime", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.UpdatedTimeXml = (string)tvalue;
    			    }	
    			    else
    			    if("name".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("name", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.Name = (System.String)tvalue;
    			    }	
    			    else
    			    if("deviceSecret".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	// "deviceSecret" and "name" are read as plain strings like the other text
    			    	// properties. They are set only when ReadElementUtil returns a non-null
    			    	// value.
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.String), new JsonSerializationContext("deviceSecret", context.JsonContext, hdata, context));
                        if (tvalue != null)
                            hdata.DeviceSecret = (System.String)tvalue;
    			    }	
    			    else
    			    if("$type".Equals(r.Value))
    			    {
    			    	// ReadAsString advances the reader onto the "$type" value and returns it.
    			    	// The binder resolves that type name against the fixed assembly name
    			    	// passed here.
    			    	Type bType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
    			    	// If the bound type is SecurityDevice itself, parsing continues in this
    			    	// loop. Otherwise the rest of the object goes to that type's formatter,
    			    	// whose result must cast to SecurityDevice. Values read before "$type"
    			    	// live only in hdata, which is passed to CopyObjectData on the returned
    			    	// object before that object is returned in place of hdata.
    			    	if (bType != typeof(SecurityDevice))
    				    {
    				    	SecurityDevice cobject = (SecurityDevice)context.JsonContext.GetFormatter(bType).Deserialize(r, bType, context);
    						cobject.CopyObjectData(hdata, true);
    				    	return cobject;	
    				    }
    			    }
    			    else
    				    r.Skip();
    			}
    			else if(r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
                    return hdata;
                else
                    throw new JsonSerializationException("JSON in invalid state");
    		}
    		// This is reached only when the reader runs out of tokens before the closing brace.
    		// The partly filled object is returned without an error.
    		return hdata;
    	}	
    
    	/// <summary>
    	/// From simple value
    	/// </summary>
    	public object FromSimpleValue(object o)
    	{
    		// No scalar form is supported here: every input, null included, yields null.
    		return null;
    	}
    
    	/// <summary>
    	/// To simple value
    	/// </summary>
    	/// <returns></returns>
    	public object GetSimpleValue(object o)
    	{
    		// This returns null for any object, so this formatter never reduces a SecurityDevice
    		// to a single simple value.
    		return null;
    	}
    }
}
