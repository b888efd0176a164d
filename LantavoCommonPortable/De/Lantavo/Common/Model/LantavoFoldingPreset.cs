/*
 * Describes a folding preset as a list entry with two flags and an ordered list of roll width
 * mappings. The flags raise PropertyChanged when their value changes, and the mappings sit in a
 * private list that the property setter rebuilds on every set. ValueEquals adds the base
 * comparison to the flag and mapping checks, while ContentEquals compares only runtime type, flags
 * and mappings. Both compare mappings pairwise by position. CopyContentFrom copies the base part,
 * then the flags and a new object for each mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using De.Lantavo.Common;

namespace De.Lantavo.Common.Model
{
    [DataContract]
    public class LantavoFoldingPreset : LantavoListEntry<LantavoFoldingPreset, LantavoFoldingPresetIconKey>
    {
        #region Variables

        public const string DoFoldingPropertyName = "DoFolding"; 
        private bool _doFolding;

        public const string UseLegendPositionPropertyName = "UseLegendPosition"; 
        private bool _useLegendPosition;
        
        private List<LantavoRollWidthMapping> _rollWidthMappings;
        
        #endregion Variables
        
        #region Public functionality

        [DataMember]
        public bool DoFolding
        {
            get
            {
                return this._doFolding;
            }
            set
            {
                if (!this._doFolding.Equals(value))
                {
                    this._doFolding = value;
                    this.OnPropertyChanged(DoFoldingPropertyName);
                }
            }
        }

        [DataMember]
        public bool UseLegendPosition
        {
            get
            {
                return this._useLegendPosition;
            }
            set
            {
                if (!this._useLegendPosition.Equals(value))
                {
                    this._useLegendPosition = value;
                    this.OnPropertyChanged(UseLegendPositionPropertyName);
                }
            }
        }

        /// <summary>
        /// The getter returns the live list, which callers may change. The setter copies the given
        /// items into a new list, so the passed collection itself is never kept.
        /// </summary>
        [DataMember]
        public ICollection<LantavoRollWidthMapping> RollWidthMappings
        {
            get
            {
                return this._rollWidthMappings;
            }
            private set
            {
                this._rollWidthMappings = new List<LantavoRollWidthMapping>();
                this._rollWidthMappings.AddRange(value);
            }
        }
        
        /// <summary>
        /// A new preset starts with no mappings, both flags false and the Default icon.
        /// </summary>
        public LantavoFoldingPreset() : base()
        {
            this._rollWidthMappings = new List<LantavoRollWidthMapping>();
            this.IconKey = LantavoFoldingPresetIconKey.Default;
        }

        public override bool ValueEquals(LantavoFoldingPreset other, bool ignoreId, bool ignoreIsActive)
        {
            bool result = this.ValueEqualsBase(other, ignoreId, ignoreIsActive);
            result = result && this.UseLegendPosition == other.UseLegendPosition;
            result = result && this.DoFolding == other.DoFolding;
            // Mappings are compared by position, so the same mappings in another order are
            // unequal; for example, [a, b] against [b, a] fails at index 0.
            result = result && this.RollWidthMappings.Count == other.RollWidthMappings.Count;

            if (result)
            {
                LantavoRollWidthMapping[] lRollMappings = this.RollWidthMappings.ToArray();
                LantavoRollWidthMapping[] rRollMappings = other.RollWidthMappings.ToArray();

                // The loop stops at the first pair whose content differs.
                for (int i = 0; i < this.RollWidthMappings.Count; i++)
                {
                    LantavoRollWidthMapping lMapping = lRollMappings[i];
                    LantavoRollWidthMapping rMapping = rRollMappings[i];

                    result = result && lMapping.IsEqualContent(rMapping);

                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        public override bool ContentEquals(LantavoFoldingPreset other)
        {
            if (other == null)
            {
                return false;
            }

            if (this == (object)other)
            {
                return true;
            }

            // Unlike ValueEquals, no base values are compared here.
            bool result = this.GetType() == other.GetType();
            result = result && this.UseLegendPosition == other.UseLegendPosition;
            result = result && this.DoFolding == other.DoFolding;
            result = result && this.RollWidthMappings.Count == other.RollWidthMappings.Count;

            if (result)
            {
                LantavoRollWidthMapping[] lRollMappings = this.RollWidthMappings.ToArray();
                LantavoRollWidthMapping[] rRollMappings = other.RollWidthMappings.ToArray();

                for (int i = 0; i < this.RollWidthMappings.Count; i++)
                {
                    LantavoRollWidthMapping lMapping = lRollMappings[i];
                    LantavoRollWidthMapping rMapping = rRollMappings[i];

                    result = result && lMapping.IsEqualContent(rMapping);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        public override bool CopyContentFrom(LantavoFoldingPreset sourceEntry, bool ignoreId)
        {
            if (this.CopyContentFromBase(sourceEntry: sourceEntry, ignoreId: ignoreId) == false)
            {
                return false;
            }


            // Copying onto itself is skipped, because Clear would otherwise empty the very list
            // the loop then reads, losing every mapping.
            if (sourceEntry != this)
            {
                this.UseLegendPosition = sourceEntry.UseLegendPosition;
                this.DoFolding = sourceEntry.DoFolding;

                this.RollWidthMappings.Clear();
                foreach (var rollMapping in sourceEntry.RollWidthMappings)
                {
                    // Each mapping is passed to a new LantavoRollWidthMapping, so this list holds
                    // new objects rather than the source's own.
                    this.RollWidthMappings.Add(new LantavoRollWidthMapping(rollMapping));
                }
            }
            return true;
        }

        #endregion Public functionality
    }
}
