/*
 * Maps the site's upper-case JSON strings to the DealerPackage, PriceType and Status enums and
 * back, and bundles these converters into one shared serializer setting. Each converter claims its
 * enum and the nullable form, and reads a JSON null as null. An unrecognised string falls back to
 * a default member, so reading never fails on an unknown value. Writing gives back the string of
 * every member that reading yields, and throws only for Status.Unknown, which has none.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RefresherCore.Enums;

namespace RefresherCore.Converters
{
	internal static class Converter
	{
		/// <summary>
		/// DateParseHandling.None keeps date-like strings as strings so the IsoDateTimeConverter
		/// can parse them, and times without an offset are taken as UTC. With Ignore, $-prefixed
		/// metadata properties are read as ordinary data.
		/// </summary>
		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings {
			Converters = {
				DealerPackageConverter.Singleton,
				PriceTypeConverter.Singleton,
				StatusConverter.Singleton,
				new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
			},
			MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
			DateParseHandling = DateParseHandling.None
		};
	}

	internal class DealerPackageConverter : JsonConverter {
		/// <summary>
		/// Claiming the nullable type as well lets ReadJson hand back null for a JSON null.
		/// </summary>
		public override bool CanConvert(Type t) => t == typeof( DealerPackageEnum.DealerPackage ) || t == typeof( DealerPackageEnum.DealerPackage? );

		public override object ReadJson( JsonReader reader, Type t, object existingValue, JsonSerializer serializer ) {
			if ( reader.TokenType == JsonToken.Null ) return null;
			var value = serializer.Deserialize<string>( reader );
			if ( value == "NONE" ) {
				return DealerPackageEnum.DealerPackage.None;
			}
			if ( value == "BASIC" ) {
				return DealerPackageEnum.DealerPackage.Basic;
			}
			// An unknown string reads as None, so BASIC is the only input that yields Basic.
			return DealerPackageEnum.DealerPackage.None;
		}

		public override void WriteJson( JsonWriter writer, object untypedValue, JsonSerializer serializer ) {
			if ( untypedValue == null ) {
				serializer.Serialize( writer, null );
				return;
			}
			var value = (DealerPackageEnum.DealerPackage)untypedValue;
			// Both members are written back as the site names them.
			if ( value == DealerPackageEnum.DealerPackage.None ) {
				serializer.Serialize( writer, "NONE" );
				return;
			}
			if ( value == DealerPackageEnum.DealerPackage.Basic ) {
				serializer.Serialize( writer, "BASIC" );
				return;
			}
			throw new Exception( "Cannot marshal type DealerPackage" );
		}

		/// <summary>
		/// The converter holds no state, so the settings share one instance.
		/// </summary>
		public static readonly DealerPackageConverter Singleton = new DealerPackageConverter();
	}

	internal class PriceTypeConverter : JsonConverter {
		public override bool CanConvert(Type t) => t == typeof( PriceTypeEnum.PriceType ) || t == typeof( PriceTypeEnum.PriceType? );

		public override object ReadJson( JsonReader reader, Type t, object existingValue, JsonSerializer serializer ) {
			if ( reader.TokenType == JsonToken.Null ) return null;
			var value = serializer.Deserialize<string>( reader );
			switch ( value ) {
				case "FAST_BID":
					return PriceTypeEnum.PriceType.FastBid;
				case "FIXED":
					return PriceTypeEnum.PriceType.Fixed;
				case "MIN_BID":
					return PriceTypeEnum.PriceType.MinBid;
				case "NOTK":
					return PriceTypeEnum.PriceType.Notk;
				case "ON_REQUEST":
					return PriceTypeEnum.PriceType.OnRequest;
				case "EXCHANGE":
					return PriceTypeEnum.PriceType.Exchange;
				case "FREE":
					return PriceTypeEnum.PriceType.Free;
				case "SEE_DESCRIPTION":
					return PriceTypeEnum.PriceType.SeeDescription;
				case "RESERVED":
					return PriceTypeEnum.PriceType.Reserved;
			}
			// Any string not listed above, including an empty one, reads as Notk.
			return PriceTypeEnum.PriceType.Notk;
		}

		public override void WriteJson( JsonWriter writer, object untypedValue, JsonSerializer serializer ) {
			if ( untypedValue == null ) {
				serializer.Serialize( writer, null );
				return;
			}
			var value = (PriceTypeEnum.PriceType)untypedValue;
			// Every member that ReadJson gives is written back as the site names it.
			switch ( value ) {
				case PriceTypeEnum.PriceType.FastBid:
					serializer.Serialize( writer, "FAST_BID" );
					return;
				case PriceTypeEnum.PriceType.Fixed:
					serializer.Serialize( writer, "FIXED" );
					return;
				case PriceTypeEnum.PriceType.MinBid:
					serializer.Serialize( writer, "MIN_BID" );
					return;
				case PriceTypeEnum.PriceType.Notk:
					serializer.Serialize( writer, "NOTK" );
					return;
				case PriceTypeEnum.PriceType.OnRequest:
					serializer.Serialize( writer, "ON_REQUEST" );
					return;
				case PriceTypeEnum.PriceType.Exchange:
					serializer.Serialize( writer, "EXCHANGE" );
					return;
				case PriceTypeEnum.PriceType.Free:
					serializer.Serialize( writer, "FREE" );
					return;
				case PriceTypeEnum.PriceType.SeeDescription:
					serializer.Serialize( writer, "SEE_DESCRIPTION" );
					return;
				case PriceTypeEnum.PriceType.Reserved:
					serializer.Serialize( writer, "RESERVED" );
					return;
			}
			throw new Exception( "Cannot marshal type PriceType" );
		}

		public static readonly PriceTypeConverter Singleton = new PriceTypeConverter();
	}

	internal class StatusConverter : JsonConverter {
		public override bool CanConvert(Type t) => t == typeof( StatusEnum.Status ) || t == typeof( StatusEnum.Status? );

		public override object ReadJson( JsonReader reader, Type t, object existingValue, JsonSerializer serializer ) {
			if ( reader.TokenType == JsonToken.Null ) return null;
			var value = serializer.Deserialize<string>( reader );
			// Only ACTIVE and EXPIRING are recognised. Every other string becomes Unknown.
			if ( value == "ACTIVE" ) {
				return StatusEnum.Status.Active;
			}
			if ( value == "EXPIRING" ) {
				return StatusEnum.Status.Expiring;
			}
			return StatusEnum.Status.Unknown;
		}

		public override void WriteJson( JsonWriter writer, object untypedValue, JsonSerializer serializer ) {
			if ( untypedValue == null ) {
				serializer.Serialize( writer, null );
				return;
			}
			var value = (StatusEnum.Status)untypedValue;
			// Active and Expiring are written back as the site names them. Unknown, which stands
			// for any other string, has no outgoing string and throws.
			if ( value == StatusEnum.Status.Active ) {
				serializer.Serialize( writer, "ACTIVE" );
				return;
			}
			if ( value == StatusEnum.Status.Expiring ) {
				serializer.Serialize( writer, "EXPIRING" );
				return;
			}
			throw new Exception( "Cannot marshal type Status" );
		}

		public static readonly StatusConverter Singleton = new StatusConverter();
	}

}
