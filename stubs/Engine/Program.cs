// Stand-in hydraulic engine: the solver program, started by the compute manager stand-in with the run folder as argument.
namespace HydraulicEngine;

public static class Program
{
    /// <summary>
    /// args[0]: the run folder. Reads its inputs file, computes every step, writes the results file.
    /// Exit code 0 on success; on bad input the error is printed and the exit code is 1 (no results file).
    /// </summary>
    public static int Main(string[] args)
    {
        try
        {
            if (args.Length < 1 || string.IsNullOrWhiteSpace(args[0]))
            {
                throw new ArgumentException("Usage: HydraulicEngine <run folder>");
            }

            var runDirectory = args[0];
            var inputs = EngineFiles.ReadInputs(runDirectory);
            var results = new Solver(inputs, Console.Out).Run();
            EngineFiles.WriteResults(runDirectory, results);
            Console.WriteLine($"Solver finished: {results.Times.Count} steps, {results.Results.Count} result series written to {EngineFiles.ResultsFileName}.");
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Solver error: {ex.Message}");
            return 1;
        }
    }
}
