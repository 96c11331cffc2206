/*
 * Defines IEC-101 value sets for the property grid: AFQ codes and the quality bits of a binary
 * counter reading.
 */
using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;

namespace BaseData.Iec101
{
    #region IEC-101

    [Description("AFQ Values")]
    public enum AfqValue
    {
        [Description("Default")]
        Default = 0x00,
        [Description("Positive File")]
        PositiveFile = 0x01,
        [Description("Negative File")]
        NegativeFile = 0x02,
        [Description("Positive Section")]
        PositiveSection = 0x03,
        [Description("Negative Section")]
        NegativeSection = 0x04
    }

    /// <summary>
    /// Uses only bits 0x20 to 0x80. For example, CA | IV is 0xC0.
    /// </summary>
    [PropertyLook(typeof(PropertyCheckboxLook))]
    [PropertyFeel("checkbox")]
    [Description("Quality")]
    [Flags]
    public enum BcrQualities
    {
        [Description("Carry")]
        CY = 0x20,
        [Description("Counter Adjusted")]
        CA = 0x40,
        /// <summary>
        /// Shown as Invalid when set and Valid when cleared.
        /// </summary>
        [Description("Invalid")]
        [PropertyValueDisplayedAs("Invalid", "Valid")]
        IV = 0x80
    }

    #endregion

}
