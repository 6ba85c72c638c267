/*
 * Turns a text value into the CLR value for an OData primitive kind, so text read from records
 * gets its declared type. A value that fails to parse becomes false, zero, Guid.Empty or the
 * type's default instead of throwing. Kinds not listed, String among them, return the text
 * unchanged.
 */
using Microsoft.OData.Edm;
using System;

namespace WebServices.Services.OData {
    static class EdmExtensions {
        public static object Convert(this EdmPrimitiveTypeKind self, string str) {
            // Numbers and dates are parsed with the thread's current culture, so the same text can
            // give different values depending on the server's culture settings.
            switch (self) {
                case EdmPrimitiveTypeKind.Boolean:
                    return Boolean.TryParse(str, out var b) ? b : false;
                case EdmPrimitiveTypeKind.Byte:
                    return Byte.TryParse(str, out var @byte) ? @byte : 0;
                case EdmPrimitiveTypeKind.DateTimeOffset:
                    return DateTimeOffset.TryParse(str, out var dtos) ? dtos : default(DateTimeOffset);
                case EdmPrimitiveTypeKind.Decimal:
                    return Decimal.TryParse(str, out var dec) ? dec : Decimal.Zero;
                case EdmPrimitiveTypeKind.Double:
                    return Double.TryParse(str, out var dbl) ? dbl : 0.0;
                case EdmPrimitiveTypeKind.Guid:
                    return Guid.TryParse(str, out Guid guid) ? guid : Guid.Empty;
                case EdmPrimitiveTypeKind.Int16:
                    return Int16.TryParse(str, out var i16) ? i16 : 0;
                case EdmPrimitiveTypeKind.Int32:
                    return Int32.TryParse(str, out var i32) ? i32 : 0;
                case EdmPrimitiveTypeKind.Int64:
                    return Int64.TryParse(str, out var i64) ? i64 : 0;
                case EdmPrimitiveTypeKind.SByte:
                    return SByte.TryParse(str, out var sb) ? sb : 0;
                case EdmPrimitiveTypeKind.Single:
                    return Single.TryParse(str, out var sng) ? sng : 0;
                case EdmPrimitiveTypeKind.Date:
                    return Date.TryParse(str, out var date) ? date : default(Date);
                case EdmPrimitiveTypeKind.TimeOfDay:
                    return TimeOfDay.TryParse(str, out var tod) ? tod : default(TimeOfDay);
                default:
                    return str;
            }
        }
    }
}
