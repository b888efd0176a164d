/*
 * Describes numeric unit codes. Each instance pairs a code with a unit system, a display text and
 * a localization key, and a fixed static table lists the known codes. GetUnitInfo looks a code up
 * in that table. When nothing matches, it builds a new Unknown entry instead of returning null.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;

namespace De.Lantavo.Common.Model
{
    public class LantavoOpenApiUnitInfo : ILantavoLocalizedDisplayNameReadOnly
    {
        #region Properties

        public long Unit { get; private set; }

        public LantavoUnitSystem UnitSystem { get; private set; }

        public string AccountingLogString { get; private set; }

        public string DisplayName { get; private set; }

        public string LocalizationKey { get; private set; }

        #endregion

        #region Constructor

        public LantavoOpenApiUnitInfo(long unit, LantavoUnitSystem unitSystem, string accountingLog, string localizationKey)
        {
            Unit = unit;
            UnitSystem = unitSystem;
            AccountingLogString = accountingLog;
            // DisplayName starts as the same text as AccountingLogString, and the localization key
            // is stored separately.
            DisplayName = accountingLog;
            LocalizationKey = localizationKey;
        }

        #endregion
        #region Static

        /// <summary>
        /// Codes 5 to 7 have no entry, so GetUnitInfo resolves them to its Unknown fallback.
        /// </summary>
        public static readonly IEnumerable<LantavoOpenApiUnitInfo> UnitInfos
            = new List<LantavoOpenApiUnitInfo>()
            {
                new LantavoOpenApiUnitInfo(0, LantavoUnitSystem.Metric, "1 Linear Meters",  "_EditorString_OpenApiUnit0"),
                new LantavoOpenApiUnitInfo(1, LantavoUnitSystem.Metric, "0.1 Linear Meters","_EditorString_OpenApiUnit1"),
                new LantavoOpenApiUnitInfo(2, LantavoUnitSystem.Metric, "1 Sq. Metres",     "_EditorString_OpenApiUnit2"),
                new LantavoOpenApiUnitInfo(3, LantavoUnitSystem.Metric, "0.1 Sq. Metres",   "_EditorString_OpenApiUnit3"),
                new LantavoOpenApiUnitInfo(4, LantavoUnitSystem.Metric, "Size Count",       "_EditorString_OpenApiUnit4"),
                new LantavoOpenApiUnitInfo(8, LantavoUnitSystem.Imperial, "Linear Feet",    "_EditorString_OpenApiUnit8"),
                new LantavoOpenApiUnitInfo(9, LantavoUnitSystem.Imperial, "1 Sq. Feet",     "_EditorString_OpenApiUnit9"),
            };

        public static LantavoOpenApiUnitInfo GetUnitInfo(long unit)
        {
            // The predicate skips null entries. The third argument is a callback that traces when
            // more than one entry carries the requested Unit.
            var uInfos = LantavoNewToolsPortable.SingleOrFirstOrDefault(
                UnitInfos, 
                (u) => u != null && u.Unit == unit, 
                (u)=> LantavoTracer.TraceThisCannotHappen("More than one UnitInfo has {0}.", LantavoNewToolsPortable.GetMemberNameAndValue(u, (LantavoOpenApiUnitInfo x) => x.Unit)));
            // Example: GetUnitInfo(5) finds no match, so it returns a new instance with Unit 5,
            // LantavoUnitSystem.Unknown and "Unknown unit". The instance is not added to
            // UnitInfos, so each miss yields a fresh object.
            return uInfos != null ? uInfos : new LantavoOpenApiUnitInfo(unit, LantavoUnitSystem.Unknown, "Unknown unit", "_EditorString_OpenApiUnitUnknown");
        }
        #endregion
    }
}
