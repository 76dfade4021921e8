/*
 * Three aliases of the generated resource class, each with a private constructor.
 */
namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	internal class MSG : global::PimsDoctor.Properties.Resources
	{
		private MSG()
		{}
	}

	internal class CAPTION : global::PimsDoctor.Properties.Resources
	{
		private CAPTION()
		{}
	}

	internal class TEXT : global::PimsDoctor.Properties.Resources
	{
		private TEXT()
		{}
	}
}
