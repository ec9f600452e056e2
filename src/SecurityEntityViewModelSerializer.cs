/// <summary>
/// Serialization helper for serialized type ObveLor.Core.Model.Security.SecurityEntity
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
    public class SecurityEntityViewModelSerializer : IJsonViewModelTypeFormatter
    {
		
    	/// <summary>
    	/// Gets the type this formatter handles.
    	/// </summary>
    	public Type HandlesType { get { return typeof(Core.Model.Security.SecurityEntity); } }
    
    	/// <summary>
    	/// Model binder
    	/// </summary>
    	private ModelSerializationBinder m_binder = new ModelSerializationBinder();
    	
    	// Tracer
    	private Tracer m_tracer = Tracer.GetTracer(typeof(SecurityEntityViewModelSerializer));
    
    	/// <summary>
    	/// To JSON
    	/// </summary>
    	public void Serialize(JsonWriter w, IdentifiedData o, JsonSerializationContext context)
    	{
    		// The null check comes before the cast so that the catch block below can still call
    		// o.GetType() when it builds its message.
    		if(o == null) 
    			throw new ArgumentNullException(nameof(o));
    
            Core.Model.Security.SecurityEntity hdata = null;
            Core.Applets.ViewModel.Json.JsonSerializationContext ctx = null;
            var cache = false;
    
    		try
    		{
    			// The explicit cast accepts SecurityEntity or any subclass of it. Any other
    			// IdentifiedData type raises InvalidCastException, which is logged and turned into
    			// an ArgumentException that names both types.
    			hdata = (Core.Model.Security.SecurityEntity)o;
    		}
    		catch(Exception e)
    		{
                // The caught exception goes only to the tracer. The ArgumentException thrown next
                // does not carry it as InnerException.
                m_tracer.TraceError("Casting Error: {0}", e);
    			throw new ArgumentException($"Invalid type {o.GetType()} provided, expected {typeof(Core.Model.Security.SecurityEntity)}");
    		}
    		
    		// Create serialization context
    		if(context.ShouldSerialize("updatedTime"))
    		{
    		
    		    // Each property below passes two gates: the context's ShouldSerialize filter and a
    		    // null check. A filtered or null value produces no JSON property at all rather
    		    // than a JSON null. The update time is written only in its string form, under
    		    // "updatedTime".
    		    if (hdata.UpdatedTimeXml != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "updatedTime", hdata.UpdatedTimeXml, context, false);
    		    }
    		}
    		
    		if(context.ShouldSerialize("updatedBy"))
    		{
    		
    		    // Only the key of the updating user is written. The same holds for "createdBy" and
    		    // "obsoletedBy", so referenced SecurityUser objects never appear in this output.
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
    		        // both forms.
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
    		
    		    // ObsoletionTime and ObsoletionTimeXml are null-checked separately, so either of
    		    // "obsoletionTimeModel" and "obsoletionTime" can appear without the other.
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
    		
    		    // The key is written last, after all audit properties. Deserialize accepts
    		    // properties in any order, so this position is not relied on when reading.
    		    if (hdata.Key != null)
    		    {
    		
    		        context.JsonContext.WritePropertyUtil(w, "id", hdata.Key, context, false);
    		    }
    		}
    		
    		// Adding to the cache needs three things: the cache flag, a LoadState other than None,
    		// and a non-null key. The caching service is looked up on each call, and ?. skips the
    		// Add when none is registered.
    		if(cache && hdata.LoadState != LoadState.None && hdata.Key != null) ((Core.Services.IDataCachingService)ApplicationServiceContext.Current.GetService(typeof(Core.Services.IDataCachingService)))?.Add(hdata);
    	}
    
    	/// <summary>
    	/// Convert from JSON
    	/// </summary>
    	public object Deserialize(JsonReader r, Type asType, JsonSerializationContext context)
    	{
    		// A new instance collects the values. Any property missing from the JSON, or read as
    		// null, keeps whatever the constructor set.
    		SecurityEntity hdata = new SecurityEntity();
    
            // The loop ends at the EndObject whose depth equals startDepth. On a StartObject the
            // object's own depth is the target; otherwise the reader is taken to be one level
            // inside, so one is subtracted. Example: properties of a top-level object sit at depth
            // 1, giving startDepth 0, the depth of its closing brace.
            int startDepth = r.Depth;
    		
            if (r.TokenType != JsonToken.StartObject)
                startDepth--;
            
    		// Each pass expects a PropertyName. Known names fill hdata, and unknown names have
    		// their values skipped. The matching EndObject returns the result, and any other token
    		// throws JsonSerializationException.
    		while(r.Read())
    		{
    			if(r.TokenType == JsonToken.PropertyName) // A property to be handled
    			{
    			    // For every matched name the reader first moves from the name onto its value.
    			    // ReadElementUtil then converts that value under a child context that records
    			    // the property name and hdata as parent.
    			    if("id".Equals(r.Value))
    			    {
    			    	r.Read();
    			    	
    			    	var tvalue = context.JsonContext.ReadElementUtil(r, typeof(System.Guid?), new JsonSerializationContext("id", context.JsonContext, hdata, context));
                        // A null result leaves Key untouched, so an explicit JSON null and an
                        // absent "id" end the same way.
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
    			    	
    			    	// Serialize never writes "obsoletedByModel" or "createdByModel"; only the
    			    	// keys go out. On input, a whole nested SecurityUser is accepted and read
    			    	// through ReadElementUtil.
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
    			    	
    			    	// String and typed forms of a time arrive under separate names and set
    			    	// separate properties. A repeated name simply overwrites the earlier
    			    	// value.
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
    			    if("$type".Equals(r.Value))
    			    {
    			    	// ReadAsString advances onto the "$type" value and returns it. The binder
    			    	// resolves that type name against the fixed assembly name given here.
    			    	Type bType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
    			    	// If the bound type is SecurityEntity itself, parsing continues in this
    			    	// loop. Otherwise the rest of the object is handed to that type's
    			    	// formatter, whose result must cast to SecurityEntity. Values read before
    			    	// "$type" exist only in hdata, which is passed to CopyObjectData on the
    			    	// returned object before that object replaces hdata as the result.
    			    	if (bType != typeof(SecurityEntity))
    				    {
    				    	SecurityEntity cobject = (SecurityEntity)context.JsonContext.GetFormatter(bType).Deserialize(r, bType, context);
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
    		// This is reached only when the reader runs out of tokens before the closing brace,
    		// and the partly filled object is returned without an error.
    		return hdata;
    	}	
    
    	/// <summary>
    	/// From simple value
    	/// </summary>
    	public object FromSimpleValue(object o)
    	{
    		// This formatter has no scalar form for the type: every input, null included, yields
    		// null.
    		return null;
    	}
    
    	/// <summary>
    	/// To simple value
    	/// </summary>
    	/// <returns></returns>
    	public object GetSimpleValue(object o)
    	{
    		// This returns null for any object, so the type is not reduced to one simple value by
    		// this formatter.
    		return null;
    	}
    }
}
