/*
 * Factory contract whose single method builds an ILogger without needing any context.
 */
namespace OverStore.Configuration.Logger
{
	using OverStore.Runtime.Logger;

	public interface ILoggerConfiguration
	{
		ILogger CreateLogger();
	}
}
