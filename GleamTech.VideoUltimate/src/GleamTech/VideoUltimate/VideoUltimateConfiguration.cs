using System;
using System.Runtime.InteropServices;
using GleamTech.Configuration;
using GleamTech.Reflection;

namespace GleamTech.VideoUltimate
{
	/// <summary>
	/// The configuration of VideoUltimate.
	/// </summary>
	[ProductConfiguration(TrialDays = 30, TrialGuid = "{5e127fee-2507-4726-8d22-9f093d97caf3}", KnownAssemblies = "GleamTech.FileUltimate")]
	public sealed class VideoUltimateConfiguration : ProductConfiguration<VideoUltimateConfiguration>
	{
		/// <summary>
		/// Gets the current configuration.
		/// </summary>
		/// <value>
		/// The current.
		/// </value>
		public static VideoUltimateConfiguration Current => CurrentInternal;

		/// <summary>
		/// Gets the assembly information.
		/// </summary>
		/// <value>
		/// The assembly information.
		/// </value>
		public static AssemblyInfo AssemblyInfo => AssemblyInfoInternal;

		/// <summary>
		/// Creates the license object based on provided GleamTech license key.
		/// </summary>
		/// <param name="licenseKey">Your GleamTech license key.</param>
		/// <returns>LicenseBase.</returns>
		protected override LicenseBase CreateLicense(string licenseKey)
		{
			return new VideoUltimateLicense(licenseKey, AssemblyInfo);
		}

		/// <summary>
		/// VideoFrameReader reads this once, when it is constructed.
		/// </summary>
		internal bool HasValidLicense()
		{
			return CheckLicense();
		}

		/// <summary>
		/// Initializes the current configuration.
		/// </summary>
		protected override void InitCurrent()
		{
			Load(false);
		}

		/// <summary>
		/// Allows checking the current operating system on Windows platform. As current library is built on native,
		/// it can be worked only on Windows for now. Solution for other platforms can be implemented when/if of demand.
		/// </summary>
		/// <exception cref="PlatformNotSupportedException">For non-Windows environments.</exception>
		public static void CheckPlatformSupport()
		{
			// VideoFrameReader calls this from its static setup, so on other platforms it surfaces
			// wrapped in TypeInitializationException.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				return;

			throw new PlatformNotSupportedException(AssemblyInfo.Product + " is currently supported only on Windows platform.");
		}
	}
}
