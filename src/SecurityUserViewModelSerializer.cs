/*
 * Converts SecurityUser objects to and from JSON for the view-model layer. Serialize writes one
 * property per field, and each passes through the context's ShouldSerialize filter first.
 * Deserialize walks one JSON object token by token and fills a new SecurityUser by property name.
 * If a "$type" names another type, it hands the rest of the object to that type's formatter. The
 * binder and tracer fields are per instance and hold no per-call state, and the two simple-value
 * methods always return null.
 */
using System;
using Newtonsoft.Json;
using ObveLor.Core.Model.Serialization;
using ObveLor.Core.Model.Security;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Applets.ViewModel;
using ObveLor.Core.Applets.ViewModel.Description;
using ObveLor.Core.Model;
using ObveLor.Core.Model.Attributes;
using Newtonsoft.Json.Linq;
using ObveLor.Core.Services;
using ObveLor.Core;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Constants;

namespace ObveLor.Core.Model.Json.Formatter
{
	/// <summary>
	/// Represents a JSON formatter
	/// </summary>
	public class SecurityUserViewModelSerializer : IJsonViewModelTypeFormatter
	{

		/// <summary>
		/// Gets the type that this formatter handles
		/// </summary>
		public Type HandlesType { get { return typeof(SecurityUser); } }

		/// <summary>
		/// Binder
		/// </summary>
		private ModelSerializationBinder m_binder = new ModelSerializationBinder ();

		/// <summary>
		/// Tracer
		/// </summary>
		private Tracer m_tracer = Tracer.GetTracer(typeof(SecurityUserViewModelSerializer));

		/// <summary>
		/// Serialize the object
		/// </summary>
		public void Serialize (JsonWriter w, IdentifiedData o, JsonSerializationContext context)
		{
			// A null object is rejected before the cast so that the error names the argument
			// rather than surfacing later as a null reference.
			if (o == null)
				throw new ArgumentNullException(nameof(o));
			// The cast is wrapped so that a wrong runtime type is reported as an ArgumentException
			// naming both the actual type and SecurityUser.
			SecurityUser data = null;
			try {
				data = (SecurityUser)o;
			}
			catch (Exception e) 
			{
				// The cast exception is only traced; it is not attached as the inner exception, so
				// its detail survives only in the trace log.
				m_tracer.TraceError ($"Casting Error: {e}");
				throw new ArgumentException ($"Invalid type {o.GetType ()} provided, expected {typeof(SecurityUser)}");
			}

			// Email
			if(context.ShouldSerialize("email"))
			{
				// Reference-typed fields are written only when non-null, so a null email produces
				// no "email" key at all rather than a JSON null. Value-typed fields such as
				// emailConfirmed are written whenever the filter allows.
				if(data.Email != null)
					context.JsonContext.WritePropertyUtil (w, "email", data.Email, context, false);
			}
			
			// Email confirmed
			if(context.ShouldSerialize("emailConfirmed"))
				context.JsonContext.WritePropertyUtil (w, "emailConfirmed", data.EmailConfirmed, context, false);
			
			// Invalid login attempts
			if(context.ShouldSerialize("invalidLoginAttempts"))
				context.JsonContext.WritePropertyUtil (w, "invalidLoginAttempts", data.InvalidLoginAttempts, context, false);
			
			// Lockout
			if(context.ShouldSerialize("lockout"))
			{
				// Lockout is written in its string form, LockoutXml, which is the same form that
				// Deserialize reads back into LockoutXml.
				if(data.LockoutXml != null)
					context.JsonContext.WritePropertyUtil (w, "lockout", data.LockoutXml, context, false);
			}
			
			// Password hash
			if(context.ShouldSerialize("passwordHash"))
			{
				// The password hash follows the same rule as the other optional fields: it is
				// emitted whenever the context's filter allows it and the value is non-null.
				if(data.PasswordHash != null)
					context.JsonContext.WritePropertyUtil (w, "passwordHash", data.PasswordHash, context, false);
			}
			
			// Security stamp
			if(context.ShouldSerialize("securityStamp"))
			{
				// The JSON key is "securityStamp" but the value comes from SecurityHash;
				// Deserialize maps the same key back to SecurityHash.
				if(data.SecurityHash != null)
					context.JsonContext.WritePropertyUtil (w, "securityStamp", data.SecurityHash, context, false);
			}
			
			// Two factor enabled
			if(context.ShouldSerialize("twoFactorEnabled"))
				context.JsonContext.WritePropertyUtil (w, "twoFactorEnabled", data.TwoFactorEnabled, context, false);
			
			// User name
			if(context.ShouldSerialize("userName"))
			{
				// A user name is written only when present, so a consumer must treat a missing
				// "userName" as null.
				if(data.UserName != null)
					context.JsonContext.WritePropertyUtil (w, "userName", data.UserName, context, false);
			}
			
			// User photo
			if(context.ShouldSerialize("photo"))
			{
				// The photo is a byte array handed to WritePropertyUtil, which decides how the
				// bytes are encoded.
				if(data.UserPhoto != null)
					context.JsonContext.WritePropertyUtil (w, "photo", data.UserPhoto, context, false);
			}
			
			// Last login time
			if(context.ShouldSerialize("lastLoginTime"))
			{
				// Last login time goes out in its string form only; no separate model-typed
				// timestamp is written for it.
				if(data.LastLoginTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "lastLoginTime", data.LastLoginTimeXml, context, false);
			}
			
			// Phone number
			if(context.ShouldSerialize("phoneNumber"))
			{
				// Phone number is optional in the same way as email.
				if(data.PhoneNumber != null)
					context.JsonContext.WritePropertyUtil (w, "phoneNumber", data.PhoneNumber, context, false);
			}
			
			// Phone number confirmed
			if(context.ShouldSerialize("phoneNumberConfirmed"))
				context.JsonContext.WritePropertyUtil (w, "phoneNumberConfirmed", data.PhoneNumberConfirmed, context, false);
			
			// User class
			if(context.ShouldSerialize("userClass"))
				context.JsonContext.WritePropertyUtil (w, "userClass", data.UserClass, context, false);
			
			// Non-versioned object UPDATED_TIME
			if(context.ShouldSerialize("updatedTime"))
			{
				// The update audit fields are written as the string timestamp plus the updater
				// key, each only when present.
				if(data.UpdatedTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "updatedTime", data.UpdatedTimeXml, context, false);
			}
			
			// Non-versioned object UPDATED_BY
			if(context.ShouldSerialize("updatedBy"))
			{
				// Only the updater's key is written, never a nested user object.
				if(data.UpdatedByKey != null)
					context.JsonContext.WritePropertyUtil (w, "updatedBy", data.UpdatedByKey, context, false);
			}
			
			
			// Entity Creation time
			if(context.ShouldSerialize("creationTimeModel"))
				context.JsonContext.WritePropertyUtil (w, "creationTimeModel", data.CreationTime, context, false);
			
			// Entity Creation time
			if(context.ShouldSerialize("creationTime"))
			{
				// Creation time is written twice: once as the model DateTimeOffset under
				// "creationTimeModel" just above, and again here as its string form.
				if(data.CreationTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "creationTime", data.CreationTimeXml, context, false);
			}
			
			// Entity Obsoletion time
			if(context.ShouldSerialize("obsoletionTimeModel"))
			{
				// Obsoletion time is nullable, so a live (non-obsoleted) user carries neither
				// obsoletion key.
				if(data.ObsoletionTime != null)
					context.JsonContext.WritePropertyUtil (w, "obsoletionTimeModel", data.ObsoletionTime, context, false);
			}
			
			// Entity Obsoletion time
			if(context.ShouldSerialize("obsoletionTime"))
			{
				if(data.ObsoletionTimeXml != null)
					context.JsonContext.WritePropertyUtil (w, "obsoletionTime", data.ObsoletionTimeXml, context, false);
			}
			
			// Base Entity Data CREATED_BY
			if(context.ShouldSerialize("createdBy"))
			{
				// Creator and obsoleter go out as keys only. Serialize never writes
				// "createdByModel" or "obsoletedByModel", although Deserialize accepts them.
				if(data.CreatedByKey != null)
					context.JsonContext.WritePropertyUtil (w, "createdBy", data.CreatedByKey, context, false);
			}
			
			// Base Entity Data OBSOLETED_BY
			if(context.ShouldSerialize("obsoletedBy"))
			{
				if(data.ObsoletedByKey != null)
					context.JsonContext.WritePropertyUtil (w, "obsoletedBy", data.ObsoletedByKey, context, false);
			}
			
			
			// Gets the key
			if(context.ShouldSerialize("id"))
			{
				// The identifier is written last and omitted when the object has no key yet.
				if(data.Key != null)
					context.JsonContext.WritePropertyUtil (w, "id", data.Key, context, false);
			}
		}

		/// <summary>
		/// Deserializes an object
		/// </summary>
		public object Deserialize (JsonReader r, Type asType, JsonSerializationContext context)
		{
			// The result starts as an empty SecurityUser, and each recognised property overwrites
			// one field. Fields absent from the JSON keep the SecurityUser defaults.
			SecurityUser retVal = new SecurityUser ();
			// me records the depth at which this object's closing EndObject will appear, which is
			// how the loop knows when its own object ends.
			int me = r.Depth;
			// If the reader is already inside the object rather than on its opening brace, the
			// current token is one level deeper. For example, on the value of "$type" the current
			// depth is 1 while the closing brace is at 0. This happens when another formatter
			// delegates to this one in mid-object.
			if (r.TokenType != JsonToken.StartObject)
				me--;
			// Each loop pass expects either a property name at this object's level or this
			// object's EndObject. Nested values are fully consumed inside the branch that handles
			// them, so any other token here throws.
			while (r.Read ()) {
				if (r.TokenType == JsonToken.PropertyName) {
					// Property names are matched in a fixed chain, and the order has no effect
					// because each key maps to one field. A duplicate key simply overwrites the
					// earlier value.
					if ("id".Equals(r.Value)) 
					{
						// The reader is advanced from the property name onto its value before
						// ReadElementUtil is called.
						r.Read ();
						// A child context names the property and carries retVal and the parent
						// context, so nested formatters can see where they are. A null result
						// leaves the field unchanged.
						var val = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("id", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.Key = (Guid?)val;
						} 
					}
					else if ("obsoletedBy".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.ObsoletedByKey = (Guid?)val;
						} 
					}
					else if ("createdBy".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.CreatedByKey = (Guid?)val;
						} 
					}
					else if ("obsoletedByModel".Equals(r.Value)) 
					{
						r.Read ();
						// The "Model" variants carry a whole nested user rather than a key. It is
						// read recursively through the same JsonContext.
						var val = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.ObsoletedBy = (SecurityUser)val;
						} 
					}
					else if ("createdByModel".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(SecurityUser), new JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.CreatedBy = (SecurityUser)val;
						} 
					}
					else if ("obsoletionTime".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.ObsoletionTimeXml = (string)val;
						} 
					}
					else if ("obsoletionTimeModel".Equals(r.Value)) 
					{
						r.Read ();
						// Nullable and non-nullable targets are read with their exact types, and
						// the val null check prevents unboxing null into a value type.
						var val = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset?), new JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.ObsoletionTime = (DateTimeOffset?)val;
						} 
					}
					else if ("creationTime".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.CreationTimeXml = (string)val;
						} 
					}
					else if ("creationTimeModel".Equals(r.Value)) 
					{
						r.Read ();
						// creationTimeModel targets a non-nullable DateTimeOffset, so a JSON null
						// leaves CreationTime at whatever the new SecurityUser holds.
						var val = context.JsonContext.ReadElementUtil(r, typeof(DateTimeOffset), new JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.CreationTime = (DateTimeOffset)val;
						} 
					}
					else if ("updatedBy".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(Guid?), new JsonSerializationContext("updatedBy", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.UpdatedByKey = (Guid?)val;
						} 
					}
					else if ("updatedTime".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("updatedTime", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.UpdatedTimeXml = (string)val;
						} 
					}
					else if ("userClass".Equals(r.Value)) 
					{
						r.Read ();
						// userClass is read as a plain Guid; a missing or null value leaves the
						// default.
						var val = context.JsonContext.ReadElementUtil(r, typeof(Guid), new JsonSerializationContext("userClass", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.UserClass = (Guid)val;
						} 
					}
					else if ("phoneNumberConfirmed".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(Boolean), new JsonSerializationContext("phoneNumberConfirmed", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.PhoneNumberConfirmed = (Boolean)val;
						} 
					}
					else if ("phoneNumber".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("phoneNumber", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.PhoneNumber = (string)val;
						} 
					}
					else if ("lastLoginTime".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("lastLoginTime", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.LastLoginTimeXml = (string)val;
						} 
					}
					else if ("photo".Equals(r.Value)) 
					{
						r.Read ();
						// The photo is requested as byte[], and ReadElementUtil performs the
						// conversion from the JSON value.
						var val = context.JsonContext.ReadElementUtil(r, typeof(byte[]), new JsonSerializationContext("photo", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.UserPhoto = (Byte[])val;
						} 
					}
					else if ("userName".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("userName", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.UserName = (string)val;
						} 
					}
					else if ("twoFactorEnabled".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(Boolean), new JsonSerializationContext("twoFactorEnabled", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.TwoFactorEnabled = (Boolean)val;
						} 
					}
					else if ("securityStamp".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("securityStamp", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.SecurityHash = (string)val;
						} 
					}
					else if ("passwordHash".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("passwordHash", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.PasswordHash = (string)val;
						} 
					}
					else if ("lockout".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("lockout", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.LockoutXml = (string)val;
						} 
					}
					else if ("invalidLoginAttempts".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(Int32), new JsonSerializationContext("invalidLoginAttempts", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.InvalidLoginAttempts = (Int32)val;
						} 
					}
					else if ("emailConfirmed".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(Boolean), new JsonSerializationContext("emailConfirmed", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.EmailConfirmed = (Boolean)val;
						} 
					}
					else if ("email".Equals(r.Value)) 
					{
						r.Read ();
						var val = context.JsonContext.ReadElementUtil(r, typeof(string), new JsonSerializationContext("email", context.JsonContext, retVal, context));
						if (val != null)
						{
							retVal.Email = (string)val;
						} 
					}
					else if("$type".Equals(r.Value))
					{
						// ReadAsString moves the reader onto the "$type" value. The binder
						// resolves that name within the model assembly it is given.
						Type type = m_binder.BindToType ("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString ());
						// If "$type" names SecurityUser itself, nothing changes and reading
						// continues in this loop.
						if(type != typeof(SecurityUser))
						{
							// For any other bound type, the rest of the object is read by that
							// type's formatter from the current position. It works because of the
							// depth adjustment at the top of Deserialize.
							var typedRetVal = (SecurityUser)context.JsonContext.GetFormatter(type).Deserialize (r, type, context);
							// retVal holds any properties read before "$type" appeared. It is
							// handed to CopyObjectData on the typed result, so that a "$type"
							// placed after other keys keeps their values.
							typedRetVal.CopyObjectData (retVal, true);
							return typedRetVal;
						}
					}
					else
						r.Skip ();
				}
				else if (r.TokenType == JsonToken.EndObject && r.Depth == me)
					return retVal;
				else
					throw new JsonSerializationException ("JSON in invalid state");
			}
			// Reached only when the reader runs out before this object's closing brace. The partly
			// filled user is returned without an error.
			return retVal;
		}

        /// <summary>
        /// From a simple value convert to complex value
        /// </summary>
        public object FromSimpleValue(object o)
        {
            // Always returns null, so a SecurityUser has no simple-value form through this
            // formatter.
            return null;
        }

        /// <summary>
        /// From a complex value get the simple value
        /// </summary>
        public object GetSimpleValue(object o)
        {
            // Always returns null, mirroring FromSimpleValue.
            return null;
        }
	}
}
