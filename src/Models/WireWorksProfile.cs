/*
 * Serializable named profile holding default, inactive and selected flags plus a SettingsDataDto;
 * its properties are plain auto-properties with no checks.
 */
using System;
using Calrerel.Stratus.Works.Revit.Data.DTO;
using Calrerel.Stratus.Works.Revit.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Models
{
	[Serializable]
	public class WireWorksProfile : IWireWorksProfile
	{
		#region Constructors

		public WireWorksProfile(string name)
		{
			Name = name;
		}

		/// <summary>
		/// With this constructor Name stays null until it is set.
		/// </summary>
		public WireWorksProfile(){}

		#endregion

		#region Implementation of IProfile

		public bool IsDefault {
			get; set;
		}

		public bool IsInActive {
			get; set;
		}

		public bool IsSelected {
			get; set;
		}

		public string Name {
			get; set;
		}

		public SettingsDataDto SettingsDataDto {
			get; set;
		}
		#endregion
	}
}
