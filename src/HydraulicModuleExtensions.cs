using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.EquipmentConstraint;
using Lordetro.Aquadvanced.Worksites.Application.Management;

namespace FendaVia.Influx.Model.Hydraulic
{
	[ExcludeFromCodeCoverage]
	internal static class HydraulicModuleExtensions
	{
		/// <summary>
		/// Builds a worksite custom field that offers three priority choices on a worksite tab:
		/// skip, override observed and forecast, and override forecast. It wraps this field in a
		/// WorksiteConfiguration and hands it to the equipment constraint manager taken from the
		/// starting context's services.
		/// </summary>
		internal static void InjectWorksiteConfiguration(this IExecutionApplicationModuleStartingContext context)
		{
			// The field's label and its tab use the same localized resource, and the field is
			// placed second both in order and in tab order.
			var restrictionPriority = new ListCustomFieldsSetting()
			{
				Id = WorksiteConfigurationConstants.PriorityCustomFieldId,
				Value = new ListCustomFieldsSettingValue()
				{
					Tab = LocalizableString.FromResource(() => HydraulicResourcesUI.WorksiteTab),
					Order = 2,
					TabOrder = 2,
					List = new[]
					{
						new ListCustomFieldsSettingValueItem()
						{
							// The item ids come from shared constants, so stored selections are
							// keyed by those ids rather than by their localized display text.
							Id = WorksiteConfigurationConstants.PriorityIds.Skip,
							Value = LocalizableString.FromResource(() => HydraulicResourcesUI.SkipPriority),
						},
						new ListCustomFieldsSettingValueItem()
						{
							Id = WorksiteConfigurationConstants.PriorityIds.OverrideObservedAndForecast,
							Value = LocalizableString.FromResource(() => HydraulicResourcesUI.OverrideObservedAndForecastPriority),
						},
						new ListCustomFieldsSettingValueItem()
						{
							Id = WorksiteConfigurationConstants.PriorityIds.OverrideForecast,
							Value = LocalizableString.FromResource(() => HydraulicResourcesUI.OverrideForecastPriority),
						},
					},
				},
				Label = LocalizableString.FromResource(() => HydraulicResourcesUI.WorksiteTab),
			};
			// The manager is used right away, so it must be resolvable from the context when the
			// module starts.
			var equipmentConstraintManager = context.GetService<IEquipmentConstraintManager>();
			var configuration = new WorksiteConfiguration
			{
				WorksiteCustomFieldsSettings = new[] { restrictionPriority },
			};
			// The injected configuration holds only this single custom field setting.
			equipmentConstraintManager.InjectConfiguration(configuration);
		}
	}
}
