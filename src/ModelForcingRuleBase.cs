/*
 * Abstract base for hydraulic forcing rules, holding the shared input source and link reference.
 * Each subclass builds a concrete control rule for a time window from its own settings. The Get
 * accessors return empty strings unless a subclass overrides them, and Validate passes straight to
 * InternalValidate, which subclasses may extend.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(
	Name = nameof(ModelForcingRuleBase),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelForcingRuleBase))]
public abstract class ModelForcingRuleBase
	: IContextualValidatableObject
{
	/// <summary>
	/// The implementations shown require UTC start and end with end not before start. They then tag
	/// the built rule with controlRuleId and ruleType.
	/// </summary>
	public abstract ControlRuleBase Build(Guid controlRuleId, DateTime start, DateTime end, double value, Type ruleType);

	[DataMember(Name = "Input")]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(Input))]
	[Required]
	public ModelForcingRuleInputBase Input { get; set; }

	/// <summary>
	/// Gets or sets reference to input link.
	/// </summary>
	[DataMember(Name = "LinkId")]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(LinkId))]
	[Required]
	public string LinkId { get; set; }

	/// <summary>
	/// An empty string means no target link; the flow regulation rule overrides this to return
	/// LinkId.
	/// </summary>
	public virtual string GetTargetLinkId()
	{
		return string.Empty;
	}

	public virtual string GetLinkToRegulate()
	{
		return string.Empty;
	}

	public virtual string GetTargetNodeId()
	{
		return string.Empty;
	}

	public void Validate(IObjectValidationContext context)
	{
		this.InternalValidate(context);
	}

	/// <summary>
	/// Empty by default, so a rule without an override adds no errors here.
	/// </summary>
	protected virtual void InternalValidate(IObjectValidationContext context)
	{
	}
}
