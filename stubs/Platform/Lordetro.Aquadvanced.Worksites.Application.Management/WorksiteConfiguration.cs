// Stand-in for the worksite application's configuration records: custom fields a module adds to worksites (plain data).
using FendaVia.Em2s;

namespace Lordetro.Aquadvanced.Worksites.Application.Management;

/// <summary>Worksite settings a module injects into the equipment constraint manager.</summary>
public class WorksiteConfiguration
{
    public ListCustomFieldsSetting[] WorksiteCustomFieldsSettings { get; set; }
}

/// <summary>A worksite custom field whose value is picked from a list.</summary>
public class ListCustomFieldsSetting
{
    public string Id { get; set; }

    public ListCustomFieldsSettingValue Value { get; set; }

    public LocalizableString Label { get; set; }
}

public class ListCustomFieldsSettingValue
{
    public LocalizableString Tab { get; set; }

    public int Order { get; set; }

    public int TabOrder { get; set; }

    public ListCustomFieldsSettingValueItem[] List { get; set; }
}

/// <summary>One option of a list custom field: the stored id and its label.</summary>
public class ListCustomFieldsSettingValueItem
{
    public string Id { get; set; }

    public LocalizableString Value { get; set; }
}
