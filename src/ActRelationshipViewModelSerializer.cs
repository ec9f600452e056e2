/*
 * Converts ActRelationship objects to and from their view-model JSON form. Serialize writes a
 * property only when the context's ShouldSerialize permits it and the value is not null. When a
 * referenced model (targetModel or relationshipTypeModel) is missing and a forced load is
 * requested, Serialize fetches it through the JSON context, attaches it to the instance, and
 * afterwards offers the instance to the data caching service. Deserialize reads the object token
 * by token, maps known property names onto a new instance, skips the rest, and hands off to
 * another formatter when "$type" names a different model type.
 */
using Newtonsoft.Json;
using ObveLor.Core.Applets.ViewModel.Json;
using ObveLor.Core.Diagnostics;
using ObveLor.Core.Model.Serialization;
using System;
using System.Linq;
namespace ObveLor.Core.Model.Json.Formatter
{
	public class ActRelationshipViewModelSerializer : ObveLor.Core.Applets.ViewModel.Json.IJsonViewModelTypeFormatter
	{
		/// <summary>
		/// Resolves the type name read after a "$type" property in Deserialize into a CLR type,
		/// against the model assembly name given there.
		/// </summary>
		private ObveLor.Core.Model.Serialization.ModelSerializationBinder m_binder = new ObveLor.Core.Model.Serialization.ModelSerializationBinder();
		/// <summary>
		/// Used here only to log the cast failure in Serialize before it is rethrown.
		/// </summary>
		private ObveLor.Core.Diagnostics.Tracer m_tracer = ObveLor.Core.Diagnostics.Tracer.GetTracer(typeof(ActRelationshipViewModelSerializer));
		/// <summary>
		/// The model type this formatter is registered for; Deserialize compares a bound "$type"
		/// against this same type to decide whether to delegate.
		/// </summary>
		public Type HandlesType
		{
			get
			{
				return typeof(ObveLor.Core.Model.Acts.ActRelationship);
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
			ObveLor.Core.Model.Acts.ActRelationship instance = null;
			ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext guardedContext = null;
			bool wasReadOnly = false;
			try
			{
				// A value of any other type fails this cast; the error is logged and rethrown as
				// an ArgumentException naming both the actual and the expected type.
				instance = (ObveLor.Core.Model.Acts.ActRelationship)o;
			}
			catch (System.Exception e)
			{
				this.m_tracer.TraceError("Casting Error: {0}", new object[]
				{
					e
				});
				throw new System.ArgumentException(System.String.Format("Invalid type {0} provided, expected {1}", o.GetType(), typeof(ObveLor.Core.Model.Acts.ActRelationship)));
			}
			// Every property block follows the same rule: write only when the context allows the
			// name and the value is non-null, so a null value leaves the property out rather than
			// writing a JSON null.
			if (context.ShouldSerialize("target"))
			{
				if (instance.TargetActKey == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "target", instance.TargetActKey, context, false);
				}
			}
			if (context.ShouldSerialize("targetModel"))
			{
				if (instance.TargetAct == null)
				{
					// The model is fetched only when the relationship has its own Key and the
					// context asks to force-load this property for that key; without a Key nothing
					// is loaded or written.
					if (instance.Key != null && context.ShouldForceLoad("targetModel", instance.Key.Value))
					{
						ObveLor.Core.Model.Acts.Act sValue;
						// The lookup uses TargetActKey, the id of the related act, while the
						// force-load decision above is keyed on this relationship's own Key.
						sValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.Acts.Act>(instance.TargetActKey);
						if (sValue != null)
						{
							// Storing the loaded act on the instance keeps it for later readers,
							// and setting wasReadOnly is what lets the instance reach the cache at
							// the end of this method.
							instance.TargetAct = sValue;
							wasReadOnly = true;
							context.JsonContext.WritePropertyUtil(w, "targetModel", instance.TargetAct, context, false);
						}
						else
						{
							// An empty lookup is reported to the context under the property name
							// and this relationship's Key, and targetModel is left out of the
							// output.
							context.RegisterMissTarget("targetModel", instance.Key.Value);
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "targetModel", instance.TargetAct, context, false);
				}
			}
			if (context.ShouldSerialize("relationshipType"))
			{
				if (instance.RelationshipTypeKey == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "relationshipType", instance.RelationshipTypeKey, context, false);
				}
			}
			if (context.ShouldSerialize("relationshipTypeModel"))
			{
				if (instance.RelationshipType == null)
				{
					// Same load-on-demand pattern as targetModel, but the concept is looked up by
					// RelationshipTypeKey.
					if (instance.Key != null && context.ShouldForceLoad("relationshipTypeModel", instance.Key.Value))
					{
						ObveLor.Core.Model.DataTypes.Concept sValue;
						sValue = context.JsonContext.LoadRelated<ObveLor.Core.Model.DataTypes.Concept>(instance.RelationshipTypeKey);
						if (sValue != null)
						{
							instance.RelationshipType = sValue;
							wasReadOnly = true;
							context.JsonContext.WritePropertyUtil(w, "relationshipTypeModel", instance.RelationshipType, context, false);
						}
						else
						{
							context.RegisterMissTarget("relationshipTypeModel", instance.Key.Value);
						}
					}
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "relationshipTypeModel", instance.RelationshipType, context, false);
				}
			}
			if (context.ShouldSerialize("effectiveVersionSequence"))
			{
				if (instance.EffectiveVersionSequenceId == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "effectiveVersionSequence", instance.EffectiveVersionSequenceId, context, false);
				}
			}
			if (context.ShouldSerialize("obsoleteVersionSequence"))
			{
				if (instance.ObsoleteVersionSequenceId == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "obsoleteVersionSequence", instance.ObsoleteVersionSequenceId, context, false);
				}
			}
			if (context.ShouldSerialize("modifiedOn"))
			{
				bool scheck;
				scheck = instance.ModifiedOn == null;
				if (scheck)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "modifiedOn", instance.ModifiedOn, context, false);
				}
			}
			if (context.ShouldSerialize("source"))
			{
				if (instance.SourceEntityKey == null)
				{
				}
				else
				{
					context.JsonContext.WritePropertyUtil(w, "source", instance.SourceEntityKey, context, false);
				}
			}
			if (context.ShouldSerialize("id"))
			{
				if (instance.Key == null)
				{
				}
				else
				{
					// The id is written last, after all other properties, so it appears at the end
					// of the JSON object.
					context.JsonContext.WritePropertyUtil(w, "id", instance.Key, context, false);
				}
			}
			// Only instances that received a loaded model during this call, are not in the New
			// load state and have a Key are cached; if no caching service is registered, the
			// null-conditional call below does nothing.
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
			ObveLor.Core.Model.Acts.ActRelationship retVal = new ObveLor.Core.Model.Acts.ActRelationship();
			// Sets the depth at which the closing brace must appear. Example: for
			// {"$type":"x",...} at the root, StartObject and EndObject are at depth 0, but a
			// delegated call starts on the "x" value at depth 1, so one is subtracted to get 0.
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
					// child context that carries the property name and the object being built; a
					// null result leaves that property unset.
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
						// "sourceModel" is read as a full Act and assigned to SourceEntity,
						// although Serialize writes only the "source" key.
						if ("sourceModel".Equals(r.Value))
						{
							r.Read();
							object sourceEntity = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Acts.Act), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("sourceModel", context.JsonContext, retVal, context));
							if (sourceEntity != null)
							{
								retVal.SourceEntity = (ObveLor.Core.Model.Acts.Act)sourceEntity;
							}
						}
						else
						{
							if ("source".Equals(r.Value))
							{
								r.Read();
								object sourceEntityKey = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("source", context.JsonContext, retVal, context));
								if (sourceEntityKey != null)
								{
									retVal.SourceEntityKey = (System.Nullable<System.Guid>)sourceEntityKey;
								}
							}
							else
							{
								if ("obsoleteVersionSequence".Equals(r.Value))
								{
									r.Read();
									object obsoleteVersionSequenceId = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<decimal>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("obsoleteVersionSequence", context.JsonContext, retVal, context));
									if (obsoleteVersionSequenceId != null)
									{
										retVal.ObsoleteVersionSequenceId = (System.Nullable<decimal>)obsoleteVersionSequenceId;
									}
								}
								else
								{
									if ("effectiveVersionSequence".Equals(r.Value))
									{
										r.Read();
										object effectiveVersionSequenceId = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<decimal>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("effectiveVersionSequence", context.JsonContext, retVal, context));
										if (effectiveVersionSequenceId != null)
										{
											retVal.EffectiveVersionSequenceId = (System.Nullable<decimal>)effectiveVersionSequenceId;
										}
									}
									else
									{
										if ("relationshipTypeModel".Equals(r.Value))
										{
											r.Read();
											object relationshipType = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.DataTypes.Concept), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("relationshipTypeModel", context.JsonContext, retVal, context));
											if (relationshipType != null)
											{
												retVal.RelationshipType = (ObveLor.Core.Model.DataTypes.Concept)relationshipType;
											}
										}
										else
										{
											if ("relationshipType".Equals(r.Value))
											{
												r.Read();
												object relationshipTypeKey = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("relationshipType", context.JsonContext, retVal, context));
												if (relationshipTypeKey != null)
												{
													retVal.RelationshipTypeKey = (System.Nullable<System.Guid>)relationshipTypeKey;
												}
											}
											else
											{
												if ("targetModel".Equals(r.Value))
												{
													r.Read();
													object targetAct = context.JsonContext.ReadElementUtil(r, typeof(ObveLor.Core.Model.Acts.Act), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("targetModel", context.JsonContext, retVal, context));
													if (targetAct != null)
													{
														retVal.TargetAct = (ObveLor.Core.Model.Acts.Act)targetAct;
													}
												}
												else
												{
													if ("target".Equals(r.Value))
													{
														r.Read();
														object targetActKey = context.JsonContext.ReadElementUtil(r, typeof(System.Nullable<System.Guid>), new ObveLor.Core.Applets.ViewModel.Json.JsonSerializationContext("target", context.JsonContext, retVal, context));
														if (targetActKey != null)
														{
															retVal.TargetActKey = (System.Nullable<System.Guid>)targetActKey;
														}
													}
													else
													{
														if ("$type".Equals(r.Value))
														{
															// ReadAsString advances the reader onto the
															// type-name string, so the reader is positioned on
															// that value if the work is handed off below.
															System.Type modelType = this.m_binder.BindToType("ObveLor.Core.Model, Version=0.9.9.15431, Culture=neutral, PublicKeyToken=null", r.ReadAsString());
															// When the JSON names another type, its formatter
															// parses the rest of the object from the current
															// position. retVal, holding what was read before
															// "$type", is passed to the result's CopyObjectData,
															// and the result is returned without this loop
															// seeing the closing brace. A "$type" equal to
															// ActRelationship simply continues the loop.
															if (modelType != typeof(ObveLor.Core.Model.Acts.ActRelationship))
															{
																var formatter = context.JsonContext.GetFormatter(modelType);
																var retVal1 = (ObveLor.Core.Model.Acts.ActRelationship)formatter.Deserialize(r, modelType, context);
																retVal1.CopyObjectData(retVal, true);
																return retVal1;
															}
														}
														else
														{
															// Unrecognized properties are skipped together with
															// their entire value, including nested objects or
															// arrays.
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
				else
				{
					// Apart from property names, only the EndObject at startDepth is expected; any
					// other token at this level, such as a bare value, stops deserialization with
					// an exception.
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
			// Reached only if the reader runs out of tokens before the closing brace, in which
			// case the partly filled object is returned.
			return retVal;
		}
		/// <summary>
		/// No simple-value form exists for this type: both this method and GetSimpleValue return
		/// null whatever they receive.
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
