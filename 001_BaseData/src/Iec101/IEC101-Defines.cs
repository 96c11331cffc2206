/*
 * Defines the enumerations for the IEC 101 telecontrol protocol: link function codes, causes of
 * transmission, qualifiers, quality and status flags, frame marker bytes and type identifications.
 * The file holds no logic. Each member maps a protocol number to a name and carries attributes.
 * Description supplies display text, and XmlType and XmlEnum set the names XmlSerializer writes.
 * Browsable(false) hides members from property grids, and the SmartPropertyGrid attributes choose
 * a checkbox editor for some flag enums. The Prm, Fcv, Mode, Class and ProtocolSpecific attributes
 * tag members with extra metadata.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VisualHint.SmartPropertyGrid;

// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo

namespace BaseData.Iec101
{
	#region Enumerations

	#region 8.2 | PRIMARY LINK CONTROL FIELD DEFINITIONS

	/// <summary>
	/// Holds link function codes for both directions in one enum. Response members reuse request
	/// numbers: RspAck and ReqResetLink are both 0, RspUserData and ReqAccessDemand both 8,
	/// RspNoData and ReqLinkStatus both 9, and RspLinkStatus and ReqClass2 both 11. A value cast
	/// from a raw number therefore cannot show which member is meant, and Enum.ToString on such a
	/// value may print either name. Every request member is tagged Prm(true) and every response
	/// member Prm(false), which is what tells the two groups apart here.
	/// </summary>
	public enum DLFunction
	{
		#region SEND/CONFIRM | MASTER

		/// <summary>
		/// Fcv is true only on ReqTest, ReqUserDataConfirm, ReqClass1 and ReqClass2; the other
		/// requests carry Fcv(false) and the responses carry no Fcv tag at all.
		/// </summary>
		[Prm(true), Fcv(false)]
		[Description("Reset Link (Confirm)")] 									ReqResetLink                         = 0,
		[Prm(true), Fcv(false)]
		[Description("Reset User (Confirm)")] 									ReqResetUser                         = 1,
		/// <summary>
		/// ReqTest is the only member tagged Balanced. ReqAccessDemand, ReqClass1, ReqClass2,
		/// RspUserData and RspNoData are tagged Unbalanced, and every other member has no Mode tag.
		/// </summary>
		[Mode(ModeType.Balanced)]
		[Prm(true), Fcv(true)]
		[Description("Test (Confirm)")] 										ReqTest                              = 2,
		[Prm(true), Fcv(true)]
		[Description("User Data (Confirm)")]									ReqUserDataConfirm                   = 3,
		[Prm(true), Fcv(false)]
		[Description("User Data (No Confirm)")]									ReqUserData                          = 4,

		/// <summary>
		/// Codes 5 to 7 fill the gap between the send/confirm and request/respond groups so those
		/// numbers have names. Browsable(false) keeps them out of property grid lists, and they
		/// carry no Prm, Fcv or Description.
		/// </summary>
		[Browsable(false)]
		NotDefined5                          = 5,
		[Browsable(false)]
		NotDefined6                          = 6,
		[Browsable(false)]
		NotDefined7                          = 7,

		#endregion

		#region REQUEST/RESPOND | MASTER

		[Mode(ModeType.Unbalanced)]
		[Prm(true), Fcv(false)]
		[Description("Access Demand")]											ReqAccessDemand                      = 8,
		[Prm(true), Fcv(false)]
		[Description("Link Status (Respond)")]									ReqLinkStatus                        = 9,
		[Mode(ModeType.Unbalanced)]
		[Prm(true), Fcv(true)]
		[Description("Request Class 1")]										ReqClass1                            = 10,
		[Mode(ModeType.Unbalanced)]
		[Prm(true), Fcv(true)]
		[Description("Request Class 2")]										ReqClass2                            = 11,

		#endregion

		#region RESPOND | SLAVE

		/// <summary>
		/// Response codes restart at 0 and overlap the request numbers above. No response member
		/// exists for 2 to 7, 10, 12 or 13. A cast of 10 resolves to ReqClass1, while 12 and 13
		/// match no member at all.
		/// </summary>
		[Prm(false)]
		[Description("Ack")]													RspAck                               = 0,
		[Prm(false)]
		[Description("Nack")]													RspNack                              = 1,
		[Mode(ModeType.Unbalanced)]
		[Prm(false)]
		[Description("User Data")]												RspUserData                          = 8,
		[Mode(ModeType.Unbalanced)]
		[Prm(false)]
		[Description("Data not Avaliable")]										RspNoData                            = 9,
		[Prm(false)]
		[Description("Status of Link")]											RspLinkStatus                        = 11,
		[Prm(false)]
		[Description("Link Service Not Functioning")]							RspLinkServiceNotFunctioning         = 14,
		[Prm(false)]
		[Description("Link Service Not Implemented")]							RspLinkServiceNotImplemented         = 15,

		#endregion
	}

	#endregion

	/// <summary>
	/// XmlSerializer names this type Cause101 and writes the short XmlEnum text for tagged members;
	/// for example, Spontaneous is written as "Spont". NotDefined, Periodic, Init and FileTransfer
	/// have no XmlEnum and are written under their member names. Numbers jump from 13 to 20, from
	/// 21 to 37 and from 38 to 44, so a raw number such as 15 casts to an unnamed value.
	/// </summary>
	[XmlType(TypeName = "Cause101")]
	public enum Cause
	{
		[Description("Not Defined")]												NotDefined                  = 0,
		[Description("Periodic")]													Periodic                    = 1,
		[XmlEnum("Back")]
		[Description("Background Scan")]											BackgroundScan              = 2,
		[XmlEnum("Spont")]
		[Description("Spontaneous")]												Spontaneous                 = 3,
		[Description("Initialized")]												Init                        = 4,
		[XmlEnum("Req")]
		[Description("Request or Requested")]										Request                     = 5,
		[XmlEnum("Act")]															
		[Description("Activation")]													Activation                  = 6,
		[XmlEnum("Actcon")]
		[Description("Activation Confirmation")]									ActivationConfirmation      = 7,
		[XmlEnum("Deact")]
		[Description("Deactivation")]												Deactivation                = 8,
		[XmlEnum("Deactcon")]
		[Description("Deactivation Confirmation")]									DeactivationConfirmation    = 9,
		[XmlEnum("Actterm")]
		[Description("Activation Termination")]										ActivationTermination       = 10,
		[XmlEnum("Retrem")]
		[Description("Return Info Caused by Remote Command")]						ReturnRemoteCommand         = 11,
		[XmlEnum("Retloc")]
		[Description("Return Info Caused by Local Command")]						ReturnLocalCommand          = 12,
		[Description("File Transfer")]												FileTransfer                = 13,
		/// <summary>
		/// GeneralInterrogation is 20 and InterrogationGroup is 21, the same numbers as Qoi.Station
		/// and Qoi.Group1. This enum has a single member for every group, while Qoi has one member
		/// per group.
		/// </summary>
		[XmlEnum("Inrogen")]
		[Description("General Interrogation")]										GeneralInterrogation        = 20,
		[XmlEnum("Inrox")]
		[Description("Interrogation Group X")]										InterrogationGroup          = 21,
		[XmlEnum("Reqcogen")]
		[Description("General Counter Request")]									GeneralCounterRequest       = 37,
		[XmlEnum("Reqcox")]
		[Description("Request Counter Group X")]									RequestCounterGroup         = 38,
		[XmlEnum("Untypeid")]
		[Description("Unknown Type Identification")]								UnknownTypeIdentification   = 44,
		[XmlEnum("Uncot")]
		[Description("Unknown COT")]												UnknownCot                  = 45,
		[XmlEnum("Uncomaddr")]
		[Description("Unknown Common Address")]										UnknownCommonAddress        = 46,
		[XmlEnum("Unioa")]
		[Description("Unknown IOA")]												UnknownIoa                  = 47,
	}

	#region 7.2.6.33  QRP |  Qualifier of reset process commmand

	/// <summary>
	/// None is 0 and the later members count up implicitly, so General is 1 and Pending is 2.
	/// </summary>
	[Description("Qualifier of reset process commmand")]
	public enum Qrp
	{
		[Description("Not used")]													None = 0,
		[Description("General reset of process")]									General,
		[Description("Reset of pending information")]								Pending
	}

	#endregion

	#region 7.2.6.27  QPA |  Qualifier of parameter activation

	/// <summary>
	/// Implicit numbering after None = 0 gives Previous 1, Addressed 2 and Persistent 3.
	/// </summary>
	[Description("Qualifier of parameter activation")]
	public enum Qpa
	{
		[Description("Not used")]													None = 0,
		[Description("Previously loaded parameters")]								Previous,
		[Description("Addressed object")]											Addressed,
		[Description("Persistent cycle")]											Persistent
	}

	#endregion

	#region 7.2.6.12  SPE | Start Events of Protection Information

	/// <summary>
	/// Each member is a single bit, so values combine. For example, GS with SL1 and SL3 is 0x01 |
	/// 0x02 | 0x08 = 0x0B, and all six together give 0x3F. No member stands for 0, so an empty
	/// value prints as "0".
	/// </summary>
	[Description("SPE")]
	[Flags]
	public enum Spe
	{
		[Description("General start of operation")]									GS		= 0x01,
		[Description("Start of operation L1")]										SL1		= 0x02,
		[Description("Start of operation L2")]										SL2		= 0x04,
		[Description("Start of operation L3")]										SL3		= 0x08,
		[Description("Start of operation IE")]										Sie		= 0x10,
		[Description("Start of operation in reverse direction")]					Srd		= 0x20,
	}

	#endregion

	#region 7.2.6.11  OCI | Output Circuit Info of Protection Equipment

	/// <summary>
	/// Bits 0x01 to 0x08 combine the same way: GC with CL2 is 0x05, and all four together give
	/// 0x0F.
	/// </summary>
	[Description("OCI")]
	[Flags]
	public enum Oci
	{
		[Description("General command to output circuit")]							GC		= 0x01,
		[Description("General command to output circuit phase L1")]				CL1		= 0x02,
		[Description("General command to output circuit phase L2")]				CL2		= 0x04,
		[Description("General command to output circuit phase L3")]				CL3		= 0x08,
	}

	#endregion

	#region Monitor Direction

	#region 7.2.3.6 DPI | Double Point Information

	/// <summary>
	/// Off is 1 and On is 2, with 0 and 3 for the two in-between states. XmlSerializer names the
	/// type Dpi101. ES further down uses the same four numbers.
	/// </summary>
	[Description("Double Point Information")]
	[XmlType(TypeName = "Dpi101")]
	public enum Dpi
	{
		[Description("Intermediate")]												Intermediate = 0,
		[Description("Off")]														Off = 1,
		[Description("On")]															On = 2,
		[Description("Indeterminate")]												Indeterminate = 3
	} // enum Dpi 

	#endregion

	#region 7.2.3.8  SIQ | Single-Point Info with Quality Descriptor

	/// <summary>
	/// Off is 0 and On is 1, unlike Dpi, where Off is 1 and On is 2. Converting between the two
	/// must map the numbers rather than cast them; a plain cast of Spi.On (1) gives Dpi.Off.
	/// </summary>
	[Description("Single Point Information")]
	public enum Spi
	{
		[Description("Off")]														Off = 0,
		[Description("On")]															On = 1
	} // enum Spi

	#endregion

	#endregion

	#region 7.2.6.19 LPC | Local Parameter Change

	/// <summary>
	/// NoChange is 0, so default(Lpc) is NoChange.
	/// </summary>
	[Description("Local Parameter Change")]
	public enum Lpc
	{
		[Description("No Change")]													NoChange = 0,
		[Description("Change")]														Change = 1
	} // enum Lpc 
	#endregion
	#endregion
	#region 7.2.6.15 ScqValue

	/// <summary>
	/// Implicit numbering runs from Default 0 and SelectFile 1 up to DeactivateSection 7.
	/// </summary>
	[Description("SCQ Values")]
	public enum ScqValue
	{
		[Description("Default")]														Default = 0,
		[Description("Select File")]												SelectFile,
		[Description("Request File")]												RequestFile,
		[Description("Deactivate File")]											DeactivateFile,
		[Description("Delete File")]												DeleteFile,
		[Description("Select Section")]												SelectSection,
		[Description("Request Section")]											RequestSection,
		[Description("Deactivate Section")]											DeactivateSection
	} // enum ScqValue

	#endregion

	#region 7.2.2.3 TransientIndication
	
	/// <summary>
	/// NotTransient is 0, so default(TransientIndication) is NotTransient.
	/// </summary>
	[Description("Transient state indication")]
	public enum TransientIndication
	{
		[Description("Not in transient state")]										NotTransient = 0,
		[Description("In transient state")]											Transient = 1
	} // enum TransientIndication

	#endregion
	#region 7.2.6.10 ACC FilesError

	/// <summary>
	/// After Default 0, implicit numbering gives MemoryError 1 through NameSection 5.
	/// </summary>
	[Description("FileErrors")]
	public enum FileError
	{
		[Description("Default")]													Default = 0,
		[Description("Memory Error")]												MemoryError,
		[Description("Checksum Error")]												ChecksumError,
		[Description("Communication Service Error")]								CommunicationService,
		[Description("Name of File Error")]											NameFile,
		[Description("Name of Section Error")]										NameSection,
	} // enum FileError

	#endregion

	#region INTERROGATION

	#region 7.2.6.22 QOI | Qualifier of Interrogation

	/// <summary>
	/// Station is 20 and each group n is 20 + n, so Group7 is 27 and Group16 is 36. None at 0 is
	/// hidden from property grids, and the numbers 1 to 19 have no member.
	/// </summary>
	[Description("Qualifier of Interrogation")]
	public enum Qoi
	{
		[Browsable(false)]														None			= 0,
		[Description("Station Interrogation")]									Station			= 20,
		[Description("Interrogation of Group 1")]								Group1			= 21,
		[Description("Interrogation of Group 2")]								Group2			= 22,
		[Description("Interrogation of Group 3")]								Group3			= 23,
		[Description("Interrogation of Group 4")]								Group4			= 24,
		[Description("Interrogation of Group 5")]								Group5			= 25,
		[Description("Interrogation of Group 6")]								Group6			= 26,
		[Description("Interrogation of Group 7")]								Group7			= 27,
		[Description("Interrogation of Group 8")]								Group8			= 28,
		[Description("Interrogation of Group 9")]								Group9			= 29,
		[Description("Interrogation of Group 10")]								Group10			= 30,
		[Description("Interrogation of Group 11")]								Group11			= 31,
		[Description("Interrogation of Group 12")]								Group12			= 32,
		[Description("Interrogation of Group 13")]								Group13			= 33,
		[Description("Interrogation of Group 14")]								Group14			= 34,
		[Description("Interrogation of Group 15")]								Group15			= 35,
		[Description("Interrogation of Group 16")]								Group16			= 36
	} // enum Qoi

	#endregion  
   
	#region 7.2.6.39  QCC | Qualifier of Counter Interrogation Request

	/// <summary>
	/// None is 0. Implicit numbering gives Group1 to Group4 the values 1 to 4 and General the value
	/// 5.
	/// </summary>
	[Description("Qualifier of Counter Interrogation Request")]
	public enum Rqt
	{
		[Description("No Counter Requested")]										None = 0,
		[Description("Request Counter Group 1")]									Group1,
		[Description("Request Counter Group 2")]									Group2,
		[Description("Request Counter Group 3")]									Group3,
		[Description("Request Counter Group 4")]									Group4,
		[Description("General Request Counter")]									General
	} // enum Rqt

	#endregion
	#region 7.2.6.40  QCC | Qualifier of Counter Interrogation Freeze

	/// <summary>
	/// Implicit numbering after None = 0 gives Freeze 1, FreezeReset 2 and Reset 3.
	/// </summary>
	[Description("Qualifier of Counter Interrogation Freeze")]
	public enum Frz
	{
		[Description("No Freeze or Reset")]											None = 0,
		[Description("Counter Freeze")]												Freeze,
		[Description("Counter Freeze with Reset")]									FreezeReset,
		[Description("Counter Reset")]												Reset
	} // enum Frz

	#endregion
	
	#region 7.2.3.7  DIQ | Double-Point Info with Quality Descriptor

	/// <summary>
	/// Only Off (1) and On (2) appear in property grids. None0 and None3 keep the values 0 and 3
	/// nameable but are hidden by Browsable(false).
	/// </summary>
	[Description("Double Command State")]
	public enum Dcs
	{
		[Browsable(false)]															
		[Description("Not Permitted")]												None0 = 0,
		[Description("Off")]														Off = 1,
		[Description("On")]															On = 2,
		[Browsable(false)]															
		[Description("Not Permitted")]												None3 = 3
	} // enum Dcs 

	#endregion
	
	#region 7.2.3.8 SIQ | Single-Point Info with Quality Descriptor

	/// <summary>
	/// Off is 0 and On is 1, unlike Dcs, where Off is 1 and On is 2, so converting between them
	/// needs a mapping.
	/// </summary>
	[Description("Single Command State")]
	public enum Scs
	{
		[Description("Off")]														Off = 0,
		[Description("On")]															On = 1
	} // enum Scs 

	#endregion

	#region 7.2.6.27 SPA | Select Execute

	/// <summary>
	/// Execute is 0 and Select is 1, so default(SE) is Execute.
	/// </summary>
	[Description("Select Execute")]
	public enum SE
	{
		[Description("Execute")]													Execute = 0,
		[Description("Select")]														Select = 1
	} // enum SE

	#endregion

	#region 7.2.6.26 OBJ | Pulse Duration

	#region 7.2.6.26 OBJ | QOC

	/// <summary>
	/// Implicit numbering after None = 0 gives Short 1, Long 2 and Persistent 3.
	/// </summary>
	[Description("Qualifier of Comand")]
	public enum QU
	{
		[Description("No additional definition")]									None = 0,
		[Description("Short pulse duration")]										Short,
		[Description("Long pulse duration")]										Long,
		[Description("Persistent output")]											Persistent
	} // enum QU

	#endregion

	#endregion

	#region Time Qualifiers

	/// <summary>
	/// A flags enum with only bits 2 and 4. Invalid | Substituted is 6. No member is 0, so a value
	/// with neither flag prints as "0".
	/// </summary>
	[Description("Time Qualifiers")]
	[Flags]
	public enum TimeQualifiers
	{
		[Description("Invalid")]
		Invalid			=	2,
		[Description("Substituted Time")]
		Substituted     =   4,

	} // enum TimeQualifiers

	#endregion
	#region RCS | Regulating Step Command State

	/// <summary>
	/// Same layout as Dcs: Lower (1) and Higher (2) are visible, while None0 and None3 give names
	/// to 0 and 3 and are hidden from property grids.
	/// </summary>
	[Description("Regulating Step Command State")]
	public enum Rcs
	{
		[Browsable(false)]															[Description("Not Permitted")]None0 = 0,
		[Description("Next Step Lower")]											Lower = 1,
		[Description("Next Step Higher")]											Higher = 2,
		[Browsable(false)]															[Description("Not Permitted")]None3 = 3
	} // enum Rcs
	
	#endregion

	#region STATION INITIALIZATION (END OF INITIALIZATION)

	#region 7.2.6.16  COI

	/// <summary>
	/// LocalPower 0, LocalManual 1, RemoteReset 2; CoiLocalParameter below is a separate enum with
	/// Unchanged 0 and Changed 1.
	/// </summary>
	[Description("Cause of Initialization: Cause")]
	public enum CoiCause
	{
		[Description("Local power switch on")]										LocalPower = 0,
		[Description("Local manual reset")]											LocalManual = 1,
		[Description("Remote reset")]												RemoteReset = 2
	} // enum CoiCause

	[Description("Cause of Initialization: Local Parameters")]
	public enum CoiLocalParameter
	{
		[Description("Initialization with unchanged local parameters")]				Unchanged = 0,
		[Description("Initialization with changed local parameters")]				Changed = 1
	} // enum CoiLocalParameter

	#endregion

	#endregion

	#region STEP WISE FILE TRANSFER
	#region 7.2.5  FRQ | File Ready Qualifier
	/// <summary>
	/// Only 0x00 and 0x80 are named, and the negative value is the top bit of a byte. A raw byte
	/// with lower bits also set, such as 0x81, casts to an unnamed Frq value. Srq below uses the
	/// same two numbers.
	/// </summary>
	[Description("FRQ")]
	public enum Frq
	{
		[Description("Positive Confirm")]											PositiveConfirm = 0x00,
		[Description("Negative Confirm")]											NegativeConfirm = 0x80
	}

	#endregion
	#region 7.2.5  SRQ | File Ready Qualifier
	[Description("SRQ")]
	public enum Srq
	{
		[Description("Positive Confirm")]											PositiveConfirm = 0x00,
		[Description("Negative Confirm")]											NegativeConfirm = 0x80
	}

	#endregion
	#region  7.2.6.38  SOF | Status of File

	/// <summary>
	/// Flag bits 0x20, 0x40 and 0x80; for example, Lfd with Fa is 0xA0. Bits 0x01 to 0x1F have no
	/// member, and no member is 0.
	/// </summary>
	[Description("SOF")]
	[Flags]
	public enum Statusof
	{
		[Description("Last File")]													Lfd = 0x20,
		[Description("Name defines subdirectory")]									For = 0x40,
		[Description("Tranfer of this file is active")]								Fa = 0x80
	}

	#endregion
	
	#region 7.2.6.25  NoF | Name of File

	/// <summary>
	/// Numbering starts at 1, so default(FileNames) is 0, which has no name and prints as "0".
	/// </summary>
	[Description("Name of File")]
	public enum FileNames
	{
		[Description("Transparent File")]											Transparent			= 1,
		[Description("Distrubance Data")]											DistrubanceData		= 2,
		[Description("Sequence Of Events")]											SequenceOfEvents	= 3,
		[Description("Sequence Of Recorded Analog Values")]							SequenceOfAnalogValues	= 4,
	}

	#endregion

	#region 7.2.6.28  LSQ | Last Section or Segment Qualifier
	
	/// <summary>
	/// NotUsed is 0 and the four transfer kinds take 1 to 4.
	/// </summary>
	[Description("LSQ")]
	public enum Lsq
	{
		[Description("Not Used")]													NotUsed                     = 0,
		[Description("File Transfer without Deactivation")]							FileTransfer                = 1,
		[Description("File Transfer with Deactivation")]							FileTransferDeactivation    = 2,
		[Description("Section Transfer without Deactivation")]						SectionTransfer             = 3,
		[Description("Section Transfer with Deactivation")]							SectionTransferDeactivation = 4,
	}

	#endregion

	#endregion
	#region FILE TRANFER
	#region 7.2.5  DIRECTORY | File Directory

	/// <summary>
	/// Monday is 1 and Sunday is 7, with 0 for NotUsed. System.DayOfWeek puts Sunday at 0 and
	/// Monday at 1. Converting a System value therefore needs Sunday mapped from 0 to 7, while
	/// Monday to Saturday keep their numbers.
	/// </summary>
	public enum DayofWeek
	{
		NotUsed		= 0,
		Monday		= 1,
		Tuesday		= 2,
		Wednesday	= 3,
		Thursday	= 4,
		Friday		= 5,
		Saturday	= 6,
		Sunday		= 7,
	}

	#endregion

	#endregion

	#endregion

	#region Flags
	#region 7.2.6.9  QDS | Quality Descriptor
	
	/// <summary>
	/// Flag bits 0x01 and 0x10 to 0x80; bits 0x02 to 0x08 have no member. OV together with IV is
	/// 0x81. The PropertyLook and PropertyFeel attributes make the grid edit this enum as a set of
	/// checkboxes.
	/// </summary>
	[Description("Quality")]
	[Flags]
	[PropertyLook(typeof(PropertyCheckboxLook))]
	[PropertyFeel("checkbox")]
	public enum QdsQualities
	{
		[Description("Overflow")]												OV = 0x01,
		[Description("Blocked")]												BL = 0x10,
		[Description("Substituted")]											SB = 0x20,
		[Description("Not Topical")]											NT = 0x40,
		/// <summary>
		/// Gives the grid the two texts "Invalid" and "Valid" to show for this flag's states.
		/// </summary>
		[PropertyValueDisplayedAs("Invalid", "Valid")]
		[Description("Invalid")]												IV = 0x80
	} // enum QDS

	#endregion

	#region 7.2.6.7   UII | Unit Identifier Information

	/// <summary>
	/// Unstructured is 0 and the four named layouts take 1 to 4; a raw value above 4 casts to an
	/// unnamed member.
	/// </summary>
	public enum PointFormat
	{
		[Description("Unstructured")]												Unstructured		= 0x00,
		[Description("8.8")]														Format_8_8			= 0x01,
		[Description("8.8.8")]														Format_8_8_8		= 0x02,
		[Description("16.8")]														Format_16_8			= 0x03,
		[Description("8.16")]														Format_8_16			= 0x04,
	}

	#endregion
	#region 7.2.6.34 QDP | Quality Descriptor for Prorection Equipment
	
	/// <summary>
	/// Uses the same upper bits as QdsQualities (0x10 to 0x80), but 0x08 is EI and no member uses
	/// 0x01. EI together with IV is 0x88.
	/// </summary>
	[Description("Quality")]
	[Flags]
	public enum Qdp
	{
		[Description("Elapsed time invalid")]									EI = 0x08,
		[Description("Blocked")]												BL = 0x10,
		[Description("Substituted")]											SB = 0x20,
		[Description("Not Topical")]											NT = 0x40,
		[Description("Invalid")]												IV = 0x80
	} // enum Qdp 

	#endregion

	#region 7.2.3.10 SEP | Single Event of Protection Equipment

	/// <summary>
	/// Uses the same numbers as Dpi (0, 1 Off, 2 On, 3), so a value can be cast between ES and Dpi
	/// without remapping.
	/// </summary>
	[Description("Event State")]
	public enum ES
	{
		[Description("Intermediate")]										Intermediate = 0,
		[Description("Off")]												Off = 1,
		[Description("On")]													On = 2,
		[Description("Indeterminate")]										Indeterminate = 3
	} // enum ES 

	#endregion

	#region 7.2.6.20 QMR | Quality Descriptor for Measured Values

	/// <summary>
	/// Names only bits 0x10 to 0x80, matching the upper bits of QdsQualities. Casting a
	/// QdsQualities value that has OV (0x01) set gives a value with a bit this enum does not name.
	/// </summary>
	[Description("Quality")]
	[Flags]
	[PropertyLook(typeof(PropertyCheckboxLook))]
	[PropertyFeel("checkbox")]
	public enum SDQualities
	{
		[Description("Blocked")]											BL = 0x10,
		[Description("Substituted")]										SB = 0x20,
		[Description("Not Topical")]										NT = 0x40,
		[PropertyValueDisplayedAs("Invalid", "Valid")]
		[Description("Invalid")]											IV = 0x80
	} // enum SDQualities

	#endregion

	#region 7.2.6.32 QDS | Quality Descriptor

	/// <summary>
	/// IV here is bit 0x01, not 0x80 as in QdsQualities and SDQualities, so this flag cannot be
	/// carried across by a plain cast.
	/// </summary>
	[Description("Validity")]
	[Flags]
	[PropertyLook(typeof(PropertyCheckboxLook))]
	[PropertyFeel("checkbox")]
	public enum InvalidQualities
	{ 
		[PropertyValueDisplayedAs("Invalid", "Valid")]
 		[Description("Invalid")] IV = 0x01
	} // enum InvalidQualities

	#endregion

	#region 7.2.6.21 QPM | Qualifier of parameter of Measured Values

	/// <summary>
	/// None is 0, followed by Threshold 1, Smoothing 2, LowLimit 3 and HighLimit 4.
	/// </summary>
	[Description("Kind of Parameter")]
	public enum Kpa //[*]Kind of Parameter
	{
		[Description("Not used")]											None = 0x00,
		[Description("Threshold Value")]									Threshold = 0x01,
		[Description("Smoothing Factor")]									Smoothing = 0x02,
		[Description("Low Limit")]											LowLimit = 0x03,
		[Description("High Limit")]											HighLimit = 0x04,
	}

	/// <summary>
	/// Operation is 0 and NoOperation is 1, so default(Pop) is Operation.
	/// </summary>
	[Description("Parameter in Operation")]
	public enum Pop //[*] Parameter in Operation
	{
		[Description("Operation")]											Operation = 0x00,
		[Description("Not in Operation")]									NoOperation = 0x01,
	}

	#endregion
	#endregion

	#region PRIMARY LINK CONTROL FIELD DEFINITIONS

	/// <summary>
	/// VariableStart and VariableStop share 0x68, so comparing a byte with either gives the same
	/// result, and Enum.ToString on 0x68 may print either name. Every other byte not listed casts
	/// to an unnamed value.
	/// </summary>
	public enum FrameType
	{
		None = 0x00,
		FixedStart = 0x10,
		VariableStop = 0x68,
		VariableStart = 0x68,
		Stop = 0x16,
		Ack = 0xE5,
		Nack = 0xA2
	}

	/// <summary>
	/// None is 0, Class1 is 1 and Class2 is 2. TypeIdentification members use Class1 and Class2 as
	/// their Class tag.
	/// </summary>
	public enum ClassType
	{
		[Description("None")]												None = 0x00,
		[Description("Class 1")]											Class1 = 0x01,
		[Description("Class 2")]											Class2 = 0x02
	}

	/// <summary>
	/// This is not a Flags enum: Both is 0, and Balanced | Unbalanced would be 3, which has no
	/// member. DLFunction members use Balanced and Unbalanced as their Mode tag.
	/// </summary>
	public enum ModeType
	{
		Both		= 0x00,
		Balanced	= 0x01,
		Unbalanced	= 0x02
	}

    #endregion
	#region  7.2.6.8 | Type Identification

	/// <summary>
	/// XmlSerializer names the type TypeIdent101. Member numbers leave gaps at 22 to 29, 41 to 44,
	/// 52 to 57, 65 to 69, 71 to 99, 108 to 109 and 114 to 119. Enum.IsDefined is the way to tell a
	/// listed number from an unnamed one cast from raw data.
	/// </summary>
	[Description("Type Identification")]
	[XmlType("TypeIdent101")]
	public enum TypeIdentification
	{
		#region NOT USED

		[Description("Not Defined")] M_Not_Defined = 0,

		#endregion

		#region 7.3.1 - Process Information in Monitoring Direction

		/// <summary>
		/// In the monitoring range, members without a time tag (N in the middle code) are tagged
		/// Class2. Time-tagged members and protection events (T in the middle code) are tagged
		/// Class1. For example, M_SP_NA_1 (1) is Class2 and M_SP_TA_1 (2) is Class1.
		/// </summary>
		[Class(ClassType.Class2)]
		[Description("Single-Point")] M_SP_NA_1 = 1,

		[Class(ClassType.Class1)]
		[Description("Single-Point with Time")] M_SP_TA_1 = 2,

		[Class(ClassType.Class2)]
		[Description("Double-Point")] M_DP_NA_1 = 3,

		[Class(ClassType.Class1)]
		[Description("Double-Point with Time")] M_DP_TA_1 = 4,

		[Class(ClassType.Class2)]
		[Description("Step Position")] M_ST_NA_1 = 5,

		[Class(ClassType.Class1)]
		[Description("Step Position with Time")] M_ST_TA_1 = 6,

		[Class(ClassType.Class2)]
		[Description("Bit String 32-bit")] M_BO_NA_1 = 7,

		[Class(ClassType.Class1)]
		[Description("Bit String 32-bit Time Tagged")] M_BO_TA_1 = 8,

		[Class(ClassType.Class2)]
		[Description("Measurand Normalized")] M_ME_NA_1 = 9,

		[Class(ClassType.Class1)]
		[Description("Measurand Normalized with Time")] M_ME_TA_1 = 10,

		[Class(ClassType.Class2)]
		[Description("Measurand Scaled")] M_ME_NB_1 = 11,

		[Class(ClassType.Class1)]
		[Description("Measurand Scaled with Time")] M_ME_TB_1 = 12,

		[Class(ClassType.Class2)]
		[Description("Measurand Float")] M_ME_NC_1 = 13,

		[Class(ClassType.Class1)]
		[Description("Measurand Float with Time")] M_ME_TC_1 = 14,

		[Class(ClassType.Class2)]
		[Description("Integrated Totals")] M_IT_NA_1 = 15,

		[Class(ClassType.Class1)]
		[Description("Integrated Totals with Time")] M_IT_TA_1 = 16,

		[Class(ClassType.Class1)]
		[Description("Event of Protection Equipment")] M_EP_TA_1 = 17,

		[Class(ClassType.Class1)]
		[Description("Packed Event of Protection Equipment")] M_EP_TB_1 = 18,

		[Class(ClassType.Class1)]
		[Description("Packed Output Circuit Info of Protection Equipment")] M_EP_TC_1 = 19,

		[Class(ClassType.Class2)]
		[Description("Packed Single-Point Info with Status Change Detection")] M_PS_NA_1 = 20,

		[Class(ClassType.Class2)]
		[Description("Measurand value, Normalized w/o Quality")] M_ME_ND_1 = 21,

		[Class(ClassType.Class1)]
		[Description("Single-Point with Date/Time")] M_SP_TB_1 = 30,

		[Class(ClassType.Class1)]
		[Description("Double-Point with Date/Time")] M_DP_TB_1 = 31,

		[Class(ClassType.Class1)]
		[Description("Step Position with Date/Time")] M_ST_TB_1 = 32,

		[Class(ClassType.Class1)]
		[Description("Bit String 32-bit with Date/Time")] M_BO_TB_1 = 33,

		[Class(ClassType.Class1)]
		[Description("Measurand Normalized with Date/Time")] M_ME_TD_1 = 34,

		[Class(ClassType.Class1)]
		[Description("Measurand Scaled with Date/Time")] M_ME_TE_1 = 35,

		[Class(ClassType.Class1)]
		[Description("Measurand Float with Date/Time")] M_ME_TF_1 = 36,

		[Class(ClassType.Class1)]
		[Description("Integrated Totals with Date/Time")] M_IT_TB_1 = 37,

		[Class(ClassType.Class1)]
		[Description("Event of Protection Equipment (7 byte)")] M_EP_TD_1 = 38,

		[Class(ClassType.Class1)]
		[Description("Packed Event of Protection Equipment (7 byte)")] M_EP_TE_1 = 39,

		[Class(ClassType.Class1)]
		[Description("Packed Output Circuit Info of Protection Equipment (7 byte)")] M_EP_TF_1 = 40,

		#endregion

		#region 7.3.2 - Process Information in Control Direction
		/// <summary>
		/// Control-direction commands from 45 to 64 carry no Class tag, only a description.
		/// </summary>
		[Description("Single Command")] C_SC_NA_1 = 45,
		[Description("Double Command")] C_DC_NA_1 = 46,
		[Description("Regulating Step Command")] C_RC_NA_1 = 47,

		[Description("Set Point Command, Normalized")] C_SE_NA_1 = 48,
		[Description("Set Point Command, Scaled")] C_SE_NB_1 = 49,
		[Description("Set Point Command, Float")] C_SE_NC_1 = 50,

		[Description("Bit Stream of 32 bits")] C_BO_NA_1 = 51,

		/// <summary>
		/// Members 58 to 64, and C_TS_TA_1 at 107, are the only ones tagged ProtocolSpecific, each
		/// with the same IEC 60870-5-104 text.
		/// </summary>
		[ProtocolSpecific("IEC 60870-5-104")]
		[Description("Single Command Time Tagged")] C_SC_TA_1 = 58,

		[ProtocolSpecific("IEC 60870-5-104")]
		[Description("Double Command Time Tagged")] C_DC_TA_1 = 59,

		[ProtocolSpecific("IEC 60870-5-104")]
		[Description("Regulating Step Command Time Tagged")] C_RC_TA_1 = 60,

		[ProtocolSpecific("IEC 60870-5-104")]
		[Description("Set Point Command, Normalized Time Tagged")] C_SE_TA_1 = 61,

		[ProtocolSpecific("IEC 60870-5-104")]
		[Description("Set Point Command, Scaled Time Tagged")] C_SE_TB_1 = 62,

		[ProtocolSpecific("IEC 60870-5-104")]
		[Description("Set Point Command, Float Time Tagged")] C_SE_TC_1 = 63,

		[ProtocolSpecific("IEC 60870-5-104")]
		[Description("Bit Stream of 32 bits Time Tagged")] C_BO_TA_1 = 64,

		#endregion

		#region 7.4.1 - System Information in Monitoring Direction

		/// <summary>
		/// End of Initialization is tagged Class1, like the time-tagged monitoring types.
		/// </summary>
		[Class(ClassType.Class1)]
		[Description("End of Initialization")] M_EI_NA_1 = 70,

		#endregion

		#region 7.4.2 - System Information in Control Direction

		[Description("Interrogation Command")] C_IC_NA_1 = 100,

		[Description("Counter Interrogation Command")] C_CI_NA_1 = 101,
		[Description("Read Command")] C_RD_NA_1 = 102,

		/// <summary>
		/// C_CS_NA_1 is the only C_ member with a Class tag (Class1); the other system commands
		/// here carry none.
		/// </summary>
		[Class(ClassType.Class1)]
		[Description("Clock Synch Command")] C_CS_NA_1 = 103,

		[Description("Test Command")] C_TS_NA_1 = 104,
		[Description("Reset Process Command")] C_RP_NA_1 = 105,
		[Description("Delay Acquisition Command")] C_CD_NA_1 = 106,

		[ProtocolSpecific("IEC 60870-5-104")]
		[Description("Test Command Time Tagged")] C_TS_TA_1 = 107,

		#endregion

		#region 7.5.2 - Parameter in Control Direction

		/// <summary>
		/// Parameter members take 110 to 113 and carry no Class or ProtocolSpecific tags.
		/// </summary>
		[Description("Parameter of Measurand Normalized")] P_ME_NA_1 = 110,
		[Description("Parameter of Measurand Scaled")] P_ME_NB_1 = 111,
		[Description("Parameter of Measurand Float")] P_ME_NC_1 = 112,
		[Description("Parameter activation")] P_AC_NA_1 = 113,

		#endregion

		#region 7.6.2 - File Transfer

		/// <summary>
		/// File transfer members run from 120 to 126 with descriptions only; F_SC_NA_1 at 122
		/// covers four different calls under one number.
		/// </summary>
		[Description("File Ready")] F_FR_NA_1 = 120,
		[Description("Section Ready")] F_SR_NA_1 = 121,

		[Description("Call Directory, Select File, Call File, Call Section")] F_SC_NA_1 = 122,
	
		[Description("Last Section")] F_LS_NA_1 = 123,
		[Description("Ack File")] F_AF_NA_1 = 124,
		[Description("Segment")] F_SG_NA_1 = 125,
		[Description("Directory")] F_DR_TA_1 = 126,

		#endregion
	}

	#endregion

}
