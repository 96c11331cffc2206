/*
 * Turns a TSExchangeElement into the one-line text shown for it, and defers to StringConverter for
 * any other value or target type. The element's value is formatted in the element's own display
 * format, and the repeat count in decimal, both through TSDisplayString. The switch on element
 * type then picks a format string from BaseDataStrings, singular or plural according to the repeat
 * count. Helper methods append the names of referenced components, and the wording for point,
 * block and repetition counts, with a separate phrase when the count is 0.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Text;

namespace BaseData
{
	/// <summary>
	/// Provide a string representation of TSExchangeElement
	/// </summary>
	class TSExchangeElementTypeConverter : StringConverter
	{
		#region Overrides
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
		{
			TSExchangeElement exchangeElement = value as TSExchangeElement;
			// Anything other than an element converted to string, including null, falls through to
			// the base converter at the end.
			if (destinationType == typeof(string) && exchangeElement != null)
			{
				StringBuilder serializedValue = new StringBuilder();
				TSDisplayString repeatCount = new TSDisplayString();
				TSDisplayString valueString = new TSDisplayString();
				valueString.ConvertValue(exchangeElement.ValueTypeData, exchangeElement.DisplayFormat);
				repeatCount.ConvertValue(new AseTypeData((long)exchangeElement.RepeatCount), DisplayFormat.Decimal);
				switch(exchangeElement.ExchangeElementType)
				{
					// Fill-in elements share the label and wording of Constant. The text is
					// singular only when RepeatCount is exactly 1.
					case ExchangeElementType.Constant:
					case ExchangeElementType.FillIn:
						serializedValue.AppendFormat(
							(exchangeElement.RepeatCount == 1) ? BaseDataStrings.WordValue : BaseDataStrings.WordsValue,
							Enums.EnumDescription(ExchangeElementType.Constant),
							repeatCount,
							valueString);
						AddComponents(exchangeElement, serializedValue);
						return serializedValue.ToString();
					// OptionalId is likewise shown under the Optional label.
					case ExchangeElementType.Optional:
					case ExchangeElementType.OptionalId:
						serializedValue.AppendFormat(
							(exchangeElement.RepeatCount == 1) ? BaseDataStrings.WordValue : BaseDataStrings.WordsValue,
							Enums.EnumDescription(ExchangeElementType.Optional),
							repeatCount,
							valueString);
						AddComponents(exchangeElement, serializedValue);
						return serializedValue.ToString();
					case ExchangeElementType.Data:
						serializedValue.AppendFormat(
						(exchangeElement.RepeatCount == 1) ? BaseDataStrings.Word : BaseDataStrings.Words,
							Enums.EnumDescription(exchangeElement.ExchangeElementType),
							repeatCount);
						return serializedValue.ToString();
					// These point-style types get only a count phrase; their value is not shown.
					case ExchangeElementType.Analog:
					case ExchangeElementType.Pulse:
					case ExchangeElementType.XAnalog:
					case ExchangeElementType.XPulse:
					case ExchangeElementType.Points:
					case ExchangeElementType.Exception:
					case ExchangeElementType.DigitalCtl:
					case ExchangeElementType.AnalogCtl:
					case ExchangeElementType.PulseCtl:
						AddRepeatPoints(exchangeElement, serializedValue, repeatCount);
						return serializedValue.ToString();
					case ExchangeElementType.Digital:
					case ExchangeElementType.XDigital:
					case ExchangeElementType.Mcd:
					case ExchangeElementType.XMcd:
					case ExchangeElementType.Soe:
						AddRepeatBlocks(exchangeElement, serializedValue, repeatCount);
						return serializedValue.ToString();
					case ExchangeElementType.Block:
						// The cast to object makes valueString the single format argument.
						serializedValue.AppendFormat(BaseDataStrings.File, (object)valueString);
						return serializedValue.ToString();
					// Repeat elements show their value first, then a repetition phrase chosen from
					// the repeat count.
					case ExchangeElementType.Repeat:
						serializedValue.AppendFormat(
							(exchangeElement.RepeatCount == 1) ? BaseDataStrings.Element : BaseDataStrings.Elements,
							Enums.EnumDescription(exchangeElement.ExchangeElementType),
							valueString);
						AddRepeats(exchangeElement, serializedValue, repeatCount);
						return serializedValue.ToString();
					case ExchangeElementType.Link:
						serializedValue.AppendFormat(BaseDataStrings.Link, Enums.EnumDescription(exchangeElement.ExchangeElementType), exchangeElement.Link);
						return serializedValue.ToString();
					// Types with no wording here fall back to the enum member's name.
					default:
						return exchangeElement.ExchangeElementType.ToString();
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
		#endregion
		#region Utility Methods
		/// <summary>
		/// Walks the shared ComponentVector, tests each position with IsComponentReferenced and
		/// joins the matching names with a plus sign. Example: components A, B and C with Misc 5
		/// give A+C. Nothing is appended when the vector is null or no bit matches.
		/// </summary>
		static private void AddComponents(TSExchangeElement exchangeElement, StringBuilder serializedValue)
		{
			if(TSExchangeElement.ComponentVector != null)
			{
				StringBuilder components = new StringBuilder();
				int index = 0;
				foreach(TSComponent component in TSExchangeElement.ComponentVector)
				{
					if(exchangeElement.IsComponentReferenced(index))
					{
						if(components.Length > 0)
							components.Append("+");
						components.Append(component.Name);
					}
					index++;
				}
				if(components.Length > 0)
					serializedValue.AppendFormat(BaseDataStrings.With, components.ToString());
			}
		}
		/// <summary>
		/// A count of 0 means unknown and gets a phrase without a number; 1 picks the singular and
		/// larger counts the plural. AddRepeatBlocks and AddRepeats follow the same three-way
		/// split.
		/// </summary>
		static private void AddRepeatPoints(TSExchangeElement exchangeElement, StringBuilder serializedValue, TSDisplayString exchangeCount)
		{
			switch(exchangeElement.RepeatCount)
			{
				case 0:
					serializedValue.AppendFormat(BaseDataStrings.PointsUnknown, Enums.EnumDescription(exchangeElement.ExchangeElementType));
					break;
				case 1:
					serializedValue.AppendFormat(BaseDataStrings.Point, Enums.EnumDescription(exchangeElement.ExchangeElementType), exchangeCount);
					break;
				default:
					serializedValue.AppendFormat(BaseDataStrings.Points, Enums.EnumDescription(exchangeElement.ExchangeElementType), exchangeCount);
					break;
			}
		}
		static private void AddRepeatBlocks(TSExchangeElement exchangeElement, StringBuilder serializedValue, TSDisplayString exchangeCount)
		{
			switch(exchangeElement.RepeatCount)
			{
				case 0:
					serializedValue.AppendFormat(BaseDataStrings.BlocksUnknown, Enums.EnumDescription(exchangeElement.ExchangeElementType));
					break;
				case 1:
					serializedValue.AppendFormat(BaseDataStrings.Block, Enums.EnumDescription(exchangeElement.ExchangeElementType), exchangeCount);
					break;
				default:
					serializedValue.AppendFormat(BaseDataStrings.Blocks, Enums.EnumDescription(exchangeElement.ExchangeElementType), exchangeCount);
					break;
			}
		}
		static private void AddRepeats(TSExchangeElement exchangeElement, StringBuilder serializedValue, TSDisplayString exchangeCount)
		{
			switch(exchangeElement.RepeatCount)
			{
				case 0:
					serializedValue.AppendFormat(BaseDataStrings.RepetitionsUnkown);
					break;
				case 1:
					serializedValue.AppendFormat(BaseDataStrings.Repetition, exchangeCount);
					break;
				default:
					serializedValue.AppendFormat(BaseDataStrings.Repetitions, exchangeCount);
					break;
			}
		}
		#endregion
	}
}
