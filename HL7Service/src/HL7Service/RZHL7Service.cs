/*
 * Chooses how the HL7 service runs: run creates an HL7Service and either starts it in console mode
 * with the given arguments or hands it to the Service Control Manager. The choice depends on
 * StartAsService, which defaults to true and which HL7Service.OnStop also reads.
 */
using System;

using HL7MSG;

namespace HL7Service
{
	class RZHL7Service : IServiceWorker
	{
		private bool _startAsService = true;
		public bool StartAsService
		{
			get { return _startAsService; }
			set { _startAsService = value; }
		}

		public RZHL7Service()
		{
		}

		public void start(bool asService)
		{
			if (asService == false)
			{
				Console.WriteLine("Starting ...");

				Console.WriteLine("Press <return> to exit");
				Console.ReadLine();
			}
		}


		public void stop()
		{
			Console.WriteLine("Stopping ...");
		}


		public void run(string[] args)
		{
			if (StartAsService == false)
			{
				HL7Service service1 = new HL7Service(this);
				service1.StartAsConsole(args);
			}
			else
			{
				HL7Service service1 = new HL7Service(this);
				service1.start();
			}
		}
	}
}
