namespace HL7MSG
{
	public interface IServiceWorker
	{
		/// <summary>
		/// asService tells whether the worker runs as a service or interactively.
		/// </summary>
		void start(bool asService);
		void stop();
	}
}
