// Stand-in for the platform's configurator UI: runs the registered form and tree builders and prints what they declared as plain text.
using Lordetro.Aquadvanced.Worksites.Application.Management;
using Lordetro.Em2s.Configuration.Services;
using Lordetro.Em2s.Configuration.Services.ConfigurationTree;

namespace Lordetro.Em2s.Application.Configurator;

public static class ConfiguratorPrinter
{
    /// <summary>
    /// Instantiates every registered form metadata builder and tree builder, applies them, and writes
    /// per form type its groups with shown and hidden fields in order, per hierarchy its children and folders,
    /// then the worksite custom fields with their tab, label and options.
    /// </summary>
    public static void Print(ConfiguratorOptions options, IEnumerable<WorksiteConfiguration> worksiteConfigurations, TextWriter writer)
    {
        var formService = new FormMetadataService();
        foreach (var builderType in options.FormMetadataBuilderTypes)
        {
            ((IFormMetadataBuilder)Activator.CreateInstance(builderType)).Configure(formService);
        }

        var treeService = new ConfigurationTreeService();
        foreach (var builderType in options.TreeBuilderTypes)
        {
            ((IConfigurationTreeServiceBuilder)Activator.CreateInstance(builderType)).Configure(treeService);
        }

        writer.WriteLine("Forms");
        foreach (var form in formService.Types)
        {
            var header = "  " + form.Type.Name;
            if (form.AllFieldsBehavior != null)
            {
                header += $" (all fields: {form.AllFieldsBehavior})";
            }

            if (form.TableModeInArray != null)
            {
                header += $" (table mode in array: {form.TableModeInArray.Value.A}, {form.TableModeInArray.Value.B})";
            }

            writer.WriteLine(header);
            foreach (var group in form.Groups)
            {
                var indent = "    ";
                if (group.Title != null)
                {
                    writer.WriteLine($"    group \"{group.Title}\"{(group.Expanded ? " (expanded)" : " (collapsed)")}");
                    indent = "      ";
                }

                foreach (var field in group.Fields)
                {
                    writer.WriteLine($"{indent}{(field.Shown ? "show" : "hide")} {field.Name}");
                }
            }
        }

        writer.WriteLine("Tree");
        foreach (var hierarchy in treeService.Hierarchies)
        {
            writer.WriteLine("  " + hierarchy.Type.Name);
            foreach (var child in hierarchy.Children)
            {
                writer.WriteLine($"    child {child.Name}");
            }

            foreach (var folder in hierarchy.Folders)
            {
                writer.WriteLine($"    folder \"{folder.Name}\": {folder.ChildType.Name}");
            }
        }

        writer.WriteLine("Worksite fields");
        foreach (var field in worksiteConfigurations.SelectMany(c => c.WorksiteCustomFieldsSettings))
        {
            writer.WriteLine($"  {field.Id} (tab \"{field.Value.Tab}\", label \"{field.Label}\")");
            foreach (var option in field.Value.List)
            {
                writer.WriteLine($"    option {option.Id} \"{option.Value}\"");
            }
        }
    }
}
