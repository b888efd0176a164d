using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using De.Lantavo.Common;

namespace De.Lantavo.Common.Model
{
	/// <summary>
	/// Class whose instances determine the nesting parameters of a print.
	/// </summary>
	[DataContract(IsReference = true)]
	public class LantavoPrintSetting : INotifyPropertyChanged, ILantavoValueEquatable<LantavoPrintSetting>, ILantavoValueEqualizable<LantavoPrintSetting>
	{
		/// <summary>
		/// The name of the <see cref="NestingMode"/> property.
		/// </summary>
		public const string NestingModePropertyName = "NestingMode";

		private bool _savePaperCut;
		private double _nestingDistance;
		private int _maximumCount;
		/// <summary>
		/// A new setting starts without nesting, so both effective maximums are 0 until the mode
		/// changes.
		/// </summary>
		private LantavoNestMode _nestingMode = LantavoNestMode.None;
		private double _maximumHeight;

		public LantavoPrintSetting()
		{
		}

		public LantavoPrintSetting(LantavoPrintSetting printSetting): this()
		{
			if (printSetting == null)
			{
				throw new ArgumentNullException(nameof(printSetting));
			}

			UpdateFrom(printSetting);
		}

		/// <summary>
		/// UpdateFrom, ValueEqualizeTo and ValueEquals each list every data member. A new member
		/// has to be added to all three.
		/// </summary>
		public void UpdateFrom(LantavoPrintSetting other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			this.MaximumCount = other.MaximumCount;
			this.NestingMode = other.NestingMode;
			this.NestingDistance = other.NestingDistance;
			this.SavePaperCut = other.SavePaperCut;
			this.MaximumHeight = other.MaximumHeight;
		}

		/// <summary>
		/// Gets the effective maximum count where 0 for Unlimited is replaced by int.MaxValue for nesting and for none the value is set to 0.
		/// </summary>
		public int EffectiveMaximumCount
		{
			get
			{
				var mCount = MaximumCount;
				// None and Single always yield 0, whatever MaximumCount holds. Every other mode,
				// including unknown ones, treats 0 as unlimited. For example, Nest with 0 gives
				// 2147483647, Nest with 5 gives 5, and Single with 5 gives 0.
				switch (NestingMode)
				{
					case LantavoNestMode.None:
					case LantavoNestMode.Single:
					{
						mCount = 0;
						break;
					}
					case LantavoNestMode.SimpleBox:
					case LantavoNestMode.Nest:
					default:
					{
						if (mCount == 0)
						{
							mCount = Int32.MaxValue;
						}

						break;
					}
				}

				return mCount;
			}
		}
		
		/// <summary>
		/// Gets the effective maximum height where 0 for Unlimited is replaced by 999999.9 and for none the value is set to 0.
		/// </summary>
		public double EffectiveMaximumHeight
		{
			get
			{
				var mHeight = MaximumHeight;
				// Same rule as EffectiveMaximumCount. Nest with 0 gives 999999.9, while Single
				// with 120.0 gives 0. Only an exact 0 counts as unlimited.
				switch (NestingMode)
				{
					case LantavoNestMode.None:
					case LantavoNestMode.Single:
					{
						mHeight = 0;
						break;
					}
					case LantavoNestMode.SimpleBox:
					case LantavoNestMode.Nest:
					default:
					{
						if (mHeight == 0)
						{
							mHeight = 999999.9;
						}

						break;
					}
				}
		
				return mHeight;
			}
		}

		#region DataMembers

		/// <summary>
		/// Gets or sets the SavePaperCut property.
		/// </summary>
		[DataMember]
		public bool SavePaperCut { get { return _savePaperCut; } set { if (_savePaperCut != value) { _savePaperCut = value; RaisePropertyChanged(nameof(SavePaperCut)); } } }

		/// <summary>
		/// Gets or sets the NestingDistance property.
		/// </summary>
		[DataMember]
		public double NestingDistance { get { return _nestingDistance; } set { if (_nestingDistance != value) { _nestingDistance = value; RaisePropertyChanged(nameof(NestingDistance)); } } }

		/// <summary>
		/// Gets or sets the MaximumCount property.
		/// </summary>
		[DataMember]
		public int MaximumCount { get { return _maximumCount; } set { if (_maximumCount != value) { _maximumCount = value; RaisePropertyChanged(nameof(MaximumCount)); } } }

		/// <summary>
		/// Gets or sets the NestingMode property.
		/// </summary>
		[DataMember]
		public LantavoNestMode NestingMode { get { return _nestingMode; } set { if (_nestingMode != value) { _nestingMode = value; RaisePropertyChanged(NestingModePropertyName); } } }

		/// <summary>
		/// Gets or sets the MaximumHeight property.
		/// </summary>
		[DataMember]
		public double MaximumHeight { get { return _maximumHeight; } set { if (_maximumHeight != value) { _maximumHeight = value; RaisePropertyChanged(nameof(MaximumHeight)); } } }

		#endregion // DataMembers

		#region ValueEquality

		public virtual bool ValueEquals(LantavoPrintSetting other, bool ignoreId)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(other, this))
			{
				return true;
			}

			if (other.GetType() != this.GetType())
			{
				return false;
			}

			if (this.SavePaperCut != other.SavePaperCut)
			{
				return false;
			}

			// Doubles are compared exactly. A NaN value makes two distinct instances unequal even
			// when both hold NaN.
			if (this.NestingDistance != other.NestingDistance)
			{
				return false;
			}

			if (this.MaximumCount != other.MaximumCount)
			{
				return false;
			}

			if (this.NestingMode != other.NestingMode)
			{
				return false;
			}

			if (this.MaximumHeight != other.MaximumHeight)
			{
				return false;
			}

			return true;
		}

		public void ValueEqualizeTo(LantavoPrintSetting other, Action<object> actionWhenRemoved)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			this.SavePaperCut = other.SavePaperCut;
			this.NestingDistance = other.NestingDistance;
			this.MaximumCount = other.MaximumCount;
			this.NestingMode = other.NestingMode;
			this.MaximumHeight = other.MaximumHeight;
		}

		#endregion // ValueEquality

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion // INotifyPropertyChanged
	}
}
