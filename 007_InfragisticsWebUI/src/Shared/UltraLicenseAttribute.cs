/*
 * Declares a class-only attribute that records a component name and exposes a fixed table of
 * product descriptions. The component name goes to the base attribute unchanged. The product table
 * is built once per type and shared by every instance through the overridden LicensedWithProducts
 * property.
 */
using System;
using Infragistics.WebUI.Shared;

namespace Infragistics.WebUI.Shared
{
	#region CLASS: UltraLicenseAttribute

	/// <summary>
	/// Only classes can carry this attribute, and because AllowMultiple keeps its default of false,
	/// a class can carry it at most once.
	/// </summary>
	[ AttributeUsage( AttributeTargets.Class ) ]
	internal sealed class UltraLicenseAttribute : UltraLicenseAttributeBase
	{
		/// <summary>
		/// The constructor is internal, so only this assembly can create the attribute; it adds no
		/// state beyond what the base keeps.
		/// </summary>
		internal UltraLicenseAttribute( string componentName ) : base( componentName )
		{
		}

		/// <summary>
		/// Every attribute instance returns the same static array instance, not a copy.
		/// </summary>
		public override UltraProductInfoBase [] LicensedWithProducts 
		{ 
			get 
			{
				return products;
			}
		}

		/// <summary>
		/// Holds eight entries in four pairs; each pair shares a name and code string and differs
		/// only in a path ending CLR1x or CLR2x and in its Guid; every entry passes true and
		/// ProductType.Enterprise.
		/// </summary>
		private static UltraProductInfoBase [] products =
			new UltraProductInfoBase [] 
				{ 
					 new UltraProductInfo( "NetAdvantage Enterprise", 
						"Infragistics\\NetAdvantage\\CLR1x", 
						"9101", 
						new System.Guid( "{59498524-BF64-427E-AD92-D00FEBB0BD9B}" ), 
						true,
						ProductType.Enterprise, 
						6, 
						2)
					,
					 new UltraProductInfo( "NetAdvantage Enterprise", 
						"Infragistics\\NetAdvantage\\CLR2x", 
						"9101", 
						new System.Guid( "{B61E6CFB-CDE6-4E42-9164-0FBCBAA8A7A9}" ), 
						true,
						ProductType.Enterprise, 
						6, 
						2)
					,
					 new UltraProductInfo( "NetAdvantage for .Net Platform", 
						"Infragistics\\NetAdvantage\\Net\\CLR1x", 
						"9201", 
						new System.Guid( "{89F69E68-BB6E-443A-83B8-F156E92DE48E}" ), 
						true,
						ProductType.Enterprise, 
						6, 
						2)
					,
					 new UltraProductInfo( "NetAdvantage for .Net Platform", 
						"Infragistics\\NetAdvantage\\Net\\CLR2x", 
						"9201", 
						new System.Guid( "{FCF31B8B-A325-4C88-9D25-889697B7902C}" ), 
						true,
						ProductType.Enterprise, 
						6, 
						2)
					,
					 new UltraProductInfo( "NetAdvantage for .Net (Full)", 
						"Infragistics\\NetAdvantage\\Net\\Full\\CLR1x", 
						"9301", 
						new System.Guid( "{5DCCC87E-2C89-4F10-941F-C8A793C9E39E}" ), 
						true,
						ProductType.Enterprise, 
						6, 
						2)
					,
					 new UltraProductInfo( "NetAdvantage for .Net (Full)", 
						"Infragistics\\NetAdvantage\\Net\\Full\\CLR2x", 
						"9301", 
						new System.Guid( "{65FF9BF3-D092-44AE-8DF9-7538186926DD}" ), 
						true,
						ProductType.Enterprise, 
						6, 
						2)
					,
					 new UltraProductInfo( "NetAdvantage for ASP.NET", 
						"Infragistics\\NetAdvantage\\Net\\Full\\ASP.NET\\CLR1x", 
						"9401", 
						new System.Guid( "{98043980-9B21-402D-BC3C-BF30A86DEA31}" ), 
						true, 
						ProductType.Enterprise, 
						6, 
						2)
					,
					 new UltraProductInfo( "NetAdvantage for ASP.NET", 
						"Infragistics\\NetAdvantage\\Net\\Full\\ASP.NET\\CLR2x", 
						"9401", 
						new System.Guid( "{97A06D93-5B3B-47F6-9574-8E468CD26A79}" ), 
						true, 
						ProductType.Enterprise, 
						6, 
						2)
				};
	}

	#endregion // CLASS: UltraLicenseAttribute
}
