/*
 * Converts CarePlan objects to and from their view-model JSON form. Serialize writes the patient
 * target, the action list, the creation and obsoletion times (both as time values and as XML
 * strings), creator and obsoleter keys, and the id, each only when the context permits and a value
 * is present. Deserialize maps property names onto a new CarePlan, skips unknown ones, and
 * delegates to another registered formatter when "$type" names a different model type.
 * FromSimpleValue and GetSimpleValue both return null.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Serialization;
using System;
using System.Collections.Generic;
using ObveLor.Core.Model.Acts;
using ObveLor.Core.Model.Roles;
using System.Linq;
namespace ObveLor.Core.Model.Json.Formatter
{
	public class CarePlanViewModelSerializer : ObveLor.Core.Applets.ViewModel.Json.IJsonViewModelTypeFormatter
	{
		/// <summary>
		/// Turns the string after a "$type" property into a CLR type, using the model assembly name
		/// given in Deserialize.
		/// </summary>
		private ObveLor.Core.Model.Serialization.ModelSerializationBinder m_binder = new ObveLor.Core.Model.Serialization.ModelSerializationBinder();
		/// <summary>
		/// Used here only to log a failed cast in Serialize before the ArgumentException is thrown.
		/// </summary>
		private ObveLor.Core.Diagnostics.Tracer m_tracer = ObveLor.Core.Diagnostics.Tracer.GetTracer(typeof(CarePlanViewModelSerializer));
		/// <summary>
		/// Deserialize compares a bound "$type" against this type to decide whether parsing must
		/// move to another formatter.
		/// </summary>
		public Type HandlesType
		{
			get
			{
				return typeof(ObveLor.Core.Model.Acts.CarePlan);
			}
		}
/// <summary>
/// Serialize the specified value
/// </summary>
		public void Serialize(Newtonsoft.Json.JsonWriter w, ObveLor.Core.Model.IdentifiedData o, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{
			if (o == null)
			{
				throw new System.ArgumentNullException("o");
			}
			ObveLor.Core.Model.Acts.CarePlan instance = null;
			ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext guardedContext = null;
			bool wasReadOnly = false;
			try
			{
				// A non-CarePlan value fails this cast; the failure is logged and rethrown as an
				// ArgumentException naming the actual and expected types.
				instance = (ObveLor.Core.Model.Acts.CarePlan)o;
			}
			catch (System.Exception e)
			{
				this.m_tracer.TraceError("Casting Error: {0}", new object[]
				{
					e
				});
				throw new System.ArgumentException(System.String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ObveLor.Core.Model.Acts.CarePlan)));
			}
			if (context.ShouldSerialize("target"))
			{
				// When Target is null, nothing is written under "target", whether or not the
				// context requests a forced load; otherwise the whole Patient object is written,
				// not just a key.
				if (instance.Target == null)
				{
					if (instance.Key != null && context.ShouldForceLoad("target", instance.Key.Value))
					{
						ObveLor.Core.Model.Roles.Patient sValue;
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "target", instance.Target, context, false);
				}
			}
			if (context.ShouldSerialize("act"))
			{
				// An empty action list is treated like a missing one, so "act" is omitted instead
				// of written as an empty array.
				if (instance.Action == null || instance.Action.Count == 0)
				{
					if (instance.Key != null && context.ShouldForceLoad("act", instance.Key.Value))
					{
						System.Collections.Generic.List<ObveLor.Core.Model.Acts.Act> sValue;
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "act", instance.Action, context, false);
				}
			}
			// The creation time is written twice when both names are allowed: "creationTimeModel"
			// from the time value and "creationTime" from its XML string form.
			if (context.ShouldSerialize("creationTimeModel"))
			{
				bool scheck;
				// Each property is written only when permitted and non-null; a null value leaves
				// the property out of the JSON rather than writing null.
				scheck = instance.CreationTime == null;
				if (scheck)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationTimeModel", instance.CreationTime, context, false);
				}
			}
			if (context.ShouldSerialize("creationTime"))
			{
				if (instance.CreationTimeXml == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "creationTime", instance.CreationTimeXml, context, false);
				}
			}
			if (context.ShouldSerialize("obsoletionTimeModel"))
			{
				if (instance.ObsoletionTime == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletionTimeModel", instance.ObsoletionTime, context, false);
				}
			}
			if (context.ShouldSerialize("obsoletionTime"))
			{
				if (instance.ObsoletionTimeXml == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletionTime", instance.ObsoletionTimeXml, context, false);
				}
			}
			// Only the creator's key is written here; the full user is accepted as
			// "createdByModel" in Deserialize but is not produced by Serialize.
			if (context.ShouldSerialize("createdBy"))
			{
				if (instance.CreatedByKey == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "createdBy", instance.CreatedByKey, context, false);
				}
			}
			if (context.ShouldSerialize("obsoletedBy"))
			{
				if (instance.ObsoletedByKey == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoletedBy", instance.ObsoletedByKey, context, false);
				}
			}
			if (context.ShouldSerialize("id"))
			{
				if (instance.Key == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "id", instance.Key, context, false);
				}
			}
			// The instance is offered to the caching service only when wasReadOnly is set, the
			// load state is not New and a Key exists; if no caching service is registered, nothing
			// is cached.
			if (wasReadOnly && instance.LoadState != LoadState.New && instance.Key != null)
			{
				var cache = ObveLor.Core.ApplicationServiceContext.Current.GetService(typeof(ObveLor.Core.Services.IDataCachingService)) as ObveLor.Core.Services.IDataCachingService;
				cache?.Add(instance);
			}
		}
/// <summary>
/// Deserialize the specified data
/// </summary>
		public object Deserialize(Newtonsoft.Json.JsonReader r, System.Type asType, ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext context)
		{
			ObveLor.Core.Model.Acts.CarePlan retVal = new ObveLor.Core.Model.Acts.CarePlan();
			// Sets the depth at which the closing brace must appear. Example: when another
			// formatter delegates here after reading "$type", the reader sits on the type string
			// at depth 1 inside a root object whose EndObject is at depth 0, so one is subtracted.
			int startDepth = r.Depth;
			if (r.TokenType != JsonToken.StartObject)
			{
				startDepth--;
			}
			while (r.Read())
			{
				if (r.TokenType == JsonToken.PropertyName)
				{
					// Each recognized name moves the reader onto its value and reads it with a
					// child context carrying the property name and the CarePlan being built; a
					// null result leaves the property unset.
					if ("id".Equals(r.Value))
					{
						r.Read();
						object id = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("id", context.JsonContext, retVal, context));
						if (id != null)
						{
							retVal.Key = (System.Nullable<System.Guid>)id;
						}
					}
					else
					{
						if ("obsoletedBy".Equals(r.Value))
						{
							r.Read();
							object obsoletedByKey = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedBy", context.JsonContext, retVal, context));
							if (obsoletedByKey != null)
							{
								retVal.ObsoletedByKey = (System.Nullable<System.Guid>)obsoletedByKey;
							}
						}
						else
						{
							if ("createdBy".Equals(r.Value))
							{
								r.Read();
								object createdByKey = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdBy", context.JsonContext, retVal, context));
								if (createdByKey != null)
								{
									retVal.CreatedByKey = (System.Nullable<System.Guid>)createdByKey;
								}
							}
							else
							{
								// "obsoletedByModel" and "createdByModel" are read as full
								// SecurityUser objects, in addition to the plain keys handled
								// above.
								if ("obsoletedByModel".Equals(r.Value))
								{
									r.Read();
									object obsoletedBy = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletedByModel", context.JsonContext, retVal, context));
									if (obsoletedBy != null)
									{
										retVal.ObsoletedBy = (ObveLor.Core.Model.Security.SecurityUser)obsoletedBy;
									}
								}
								else
								{
									if ("createdByModel".Equals(r.Value))
									{
										r.Read();
										object createdBy = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Security.SecurityUser), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("createdByModel", context.JsonContext, retVal, context));
										if (createdBy != null)
										{
											retVal.CreatedBy = (ObveLor.Core.Model.Security.SecurityUser)createdBy;
										}
									}
									else
									{
										if ("obsoletionTime".Equals(r.Value))
										{
											r.Read();
											object obsoletionTimeXml = context.JsonContext.ReadElementUtil(r, typeof(System.String), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTime", context.JsonContext, retVal, context));
											if (obsoletionTimeXml != null)
											{
												retVal.ObsoletionTimeXml = (System.String)obsoletionTimeXml;
											}
										}
										else
										{
											if ("obsoletionTimeModel".Equals(r.Value))
											{
												r.Read();
												object obsoletionTime = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.DateTimeOffset>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoletionTimeModel", context.JsonContext, retVal, context));
												if (obsoletionTime != null)
												{
													retVal.ObsoletionTime = (System.Nullable<System.DateTimeOffset>)obsoletionTime;
												}
											}
											else
											{
												if ("creationTime".Equals(r.Value))
												{
													r.Read();
													object creationTimeXml = context.JsonContext.ReadElementUtil(r, typeof(System.String), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTime", context.JsonContext, retVal, context));
													if (creationTimeXml != null)
													{
														retVal.CreationTimeXml = (System.String)creationTimeXml;
													}
												}
												else
												{
													if ("creationTimeModel".Equals(r.Value))
													{
														r.Read();
														// "creationTimeModel" is read as a non-nullable
														// DateTimeOffset, unlike "obsoletionTimeModel",
														// which is read as a nullable value.
														object creationTime = context.JsonContext.ReadElementUtil(r, typeof(System.DateTimeOffset), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("creationTimeModel", context.JsonContext, retVal, context));
														if (creationTime != null)
														{
															retVal.CreationTime = (System.DateTimeOffset)creationTime;
														}
													}
													else
													{
														if ("act".Equals(r.Value))
														{
															r.Read();
															// "act" is read as a whole List of Act and replaces
															// the existing Action list instead of being merged
															// into it.
															object action = context.JsonContext.ReadElementUtil(r, typeof(System.Collections.Generic.List<ObveLor.Core.Model.Acts.Act>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("act", context.JsonContext, retVal, context));
															if (action != null)
															{
																retVal.Action = (System.Collections.Generic.List<ObveLor.Core.Model.Acts.Act>)action;
															}
														}
														else
														{
															if ("target".Equals(r.Value))
															{
																r.Read();
																// "target" carries a full Patient object, matching
																// what Serialize writes under the same name.
																object target = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Roles.Patient), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("target", context.JsonContext, retVal, context));
																if (target != null)
																{
																	retVal.Target = (ObveLor.Core.Model.Roles.Patient)target;
																}
															}
															else
															{
																if ("$type".Equals(r.Value))
																{
																	// ReadAsString moves the reader onto the type-name
																	// string; the delegated formatter below continues
																	// from that position.
																	System.Type modelType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
																	// When the bound type is not CarePlan, that type's
																	// formatter parses the rest of the object, retVal
																	// with the properties read so far is passed to the
																	// result's CopyObjectData, and the result is
																	// returned immediately. A "$type" naming CarePlan
																	// itself just continues the loop.
																	if (modelType != typeof(ObveLor.Core.Model.Acts.CarePlan))
																	{
																		var formatter = context.JsonContext.GetFormatter(modelType);
																		var retVal1 = (ObveLor.Core.Model.Acts.CarePlan)formatter.Deserialize(r, modelType, context);
																		retVal1.CopyObjectData(retVal, true);
																		return retVal1;
																	}
																}
																else
																{
																	// Unknown properties are skipped together with their
																	// entire value, including nested objects or arrays.
																	r.Skip();
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				else
				{
					// Apart from property names, only the EndObject at startDepth ends parsing
					// normally; any other token at this level, such as a stray value, throws.
					if (r.TokenType == JsonToken.EndObject && r.Depth == startDepth)
					{
						return retVal;
					}
					else
					{
						throw new Newtonsoft.Json.JsonSerializationException("JSON in invalid state");
					}
				}
			}
			// Reached only when the reader runs out of tokens before the closing brace; the partly
			// filled CarePlan is returned.
			return retVal;
		}
		/// <summary>
		/// CarePlan has no simple-value form: this method and GetSimpleValue both return null for
		/// any input.
		/// </summary>
		public object FromSimpleValue(object o)
		{
			return null;
		}
		public object GetSimpleValue(object o)
		{
			return null;
		}
	}
}
