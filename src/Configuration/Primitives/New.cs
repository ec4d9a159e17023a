namespace OverStore.Configuration.Primitives
{
	using OverStore.Configuration.Logger;

	public static partial class New
	{
		public static class Logger
		{
			public static ILoggerConfiguration ToConsole()
			{
				// Returns one shared configuration instance, so every caller gets the same object.
				return ConsoleLoggerConfiguration.Value;
			}

			// use this if you really don't want to log anything
			public static ILoggerConfiguration Dummy()
			{
				return DummyLoggerConfiguration.Value;
			}
		}
	}
}
