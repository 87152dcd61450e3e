/*
 * Stores one hydraulic model execution by adding the execution machine, job identifier and run
 * configuration id to the base execution. It round-trips these as XML attributes and writes two
 * text files into the run directory. SerializeExtraInformation and DeserializeExtraInformation
 * each call the base first and then handle the same three attribute names, so they have to be
 * changed together.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Linq;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    /// <summary>
    /// Base class used for core storage of hydraulic model executions.
    /// </summary>
    [DebuggerDisplay("{ForecastTime} {Hindcast} {Forecast}")]
    public class HydraulicModelExecution<TModel> : ModelExecution<TModel> where TModel : HydraulicModel
    {
        /// <summary>
        /// Both file names are relative; the save methods combine them with RunDirectory.
        /// </summary>
        internal const string RunInformationFile = "RunInformation.txt";
        internal const string ModelLogFile = "HydraulicModel.log";

        /// <summary>
        /// nameof keeps the XML attribute names equal to the property names, so renaming a property
        /// also renames the stored attribute, and elements serialized under the previous name would
        /// no longer be read.
        /// </summary>
        private const string ExecutionMachinePropertyName = nameof(ExecutionMachine);
        private const string JobIdentifierPropertyName = nameof(JobIdentifier);
        private const string RunConfigurationPropertyName = nameof(RunConfigurationId);

        public HydraulicModelExecution(string directoryName) : base(directoryName)
        {
        }
        /// <summary>
        /// Job identifier when the simulation was launched with a Hydra execution machine.
        /// </summary>
        public int JobIdentifier { get; set; }

        /// <summary>
        /// The execution machine that did the execution.
        /// </summary>
        public string ExecutionMachine { get; set; }

        /// <summary>
        /// The formated Id of the execution.
        /// </summary>
        public string RunNumber => String.Format("{0:00000000}", Id);
        /// <summary>
        /// Stored as a Guid attribute; if that attribute is absent, the Guid cast in
        /// DeserializeExtraInformation throws.
        /// </summary>
        public Guid RunConfigurationId { get; set; }

        public override bool UseFileStorage => true;

        public override bool PublicAccess => true;

        public override void SerializeExtraInformation(XElement element)
        {
            base.SerializeExtraInformation(element);
            element.AddAttribute(ExecutionMachinePropertyName, ExecutionMachine);
            element.AddAttribute(JobIdentifierPropertyName, JobIdentifier);
            element.AddAttribute(RunConfigurationPropertyName, RunConfigurationId);
        }

        public override void DeserializeExtraInformation(XElement element)
        {
            base.DeserializeExtraInformation(element);
            ExecutionMachine = (string)element.Attribute(ExecutionMachinePropertyName);
            // The int and Guid casts need their attributes to be present, while the string cast
            // for ExecutionMachine yields null when its attribute is absent.
            JobIdentifier = (int)element.Attribute(JobIdentifierPropertyName);
            RunConfigurationId = (Guid)element.Attribute(RunConfigurationPropertyName);
        }

        public void SaveRunInformation()
        {
            // The summary gives Hindcast and Forecast in hours, for example 1.5 for a 90-minute
            // hindcast, and leaves out the run configuration id.
            var content = new StringBuilder();
            content.AppendLine("----------- Run information ------------");
            content.AppendLine($"Run name: {Name}");
            content.AppendLine($"Run ID: {Id}");
            content.AppendLine($"Previous run ID: {PreviousRunId}");
            content.AppendLine("--------------- Times ------------------");
            content.AppendLine($"Time of forecast: {ForecastTime}");
            content.AppendLine($"Hindcast duration (hours): {Hindcast.TotalHours}");
            content.AppendLine($"Forecast duration (hours): {Forecast.TotalHours}");
            content.AppendLine("--------- Execution properties ---------");
            content.AppendLine($"Execution machine: {ExecutionMachine}");
            content.AppendLine($"Job identifier: {JobIdentifier}");
            // WriteAllText overwrites any earlier run information file and needs RunDirectory to
            // exist already.
            File.WriteAllText(Path.Combine(RunDirectory, RunInformationFile), content.ToString());
        }

        public void SaveModelLog(string content)
        {
            // Replaces the whole log file with the given content on each call instead of appending
            // to it.
            File.WriteAllText(Path.Combine(RunDirectory, ModelLogFile), content);
        }
    }
}
