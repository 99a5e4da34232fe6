/*
 * Parses a contract's enablement string into contract-wide flags plus one OrderTypeEnablement per
 * order type, and renders that state back into the same text. The string is a hex GEN0 bitmap
 * followed by ';'-separated order blocks of the form orderType,duration.execInst. The parsing
 * constructor checks the string against a static regex, applies the GEN0 bits through
 * aplyGEN0Section, then walks the regex captures in parseOrdersBlocks. The SMART and OCO feature
 * flags must be stored before either step, because both read them. Two strings are kept: the raw
 * or rebuilt form, and a supported form that drops OO, OC and GTT durations.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
	public sealed class ContractEnablement
	{
		#region Available Enablements
		/// <summary>
		/// Contract-wide GEN0 bits, tested when parsing in aplyGEN0Section and set again by
		/// createOrderEnablemetsString, so both directions rely on these values.
		/// </summary>
		[Flags]
		private enum Gen0
		{
			PARKED = 0x1,
			OPO = 0x2,
			OCO = 0x4,
			GO_MARKET = 0x8,
			SPREAD = 0x10,
			FIXED_INCOME = 0x20,
			ALGOFLAGGING = 0x40,
		}
		#endregion

		/// <summary>
		/// Duration bits removed when building the supported enablements string.
		/// </summary>
		private const EnablementsOrderDuration NOT_SUPPORTED_DURATIONS = EnablementsOrderDuration.OO | EnablementsOrderDuration.OC | EnablementsOrderDuration.GTT;

		#region Singletones
		/// <summary>
		/// Both presets go through the private constructor, which never touches _enablementParser.
		/// Static field initializers run before the static constructor body assigns the regex, so
		/// these instances must stay off the parsing path.
		/// </summary>
		public static readonly ContractEnablement AllowEverything = new ContractEnablement(true);
		public static readonly ContractEnablement DisallowEverything = new ContractEnablement(false);
		#endregion

		#region Creation
		#region Code's Pattern
		private static readonly Regex _enablementParser;
		#endregion

		#region Constructors
		/// <summary>
		/// Null or empty code is parsed as "0", meaning no GEN0 flags and no order blocks, while a
		/// string the regex rejects throws ArgumentException. Order types absent from the string
		/// get no entry here. A repeated order index makes the dictionary Add in parseOrdersBlocks
		/// throw.
		/// </summary>
		public ContractEnablement(string code, bool isSMARTEnabled, bool isOCOEnabled)
		{
			_orderEnablementsString = code;
			_isSMARTEnabled = isSMARTEnabled;
			_isOCOEnabled = isOCOEnabled;

			if (String.IsNullOrEmpty(code))
			{
				_orderEnablementsString = getStringForUnEnabled();
			}

			// Match enablement string
			Match parsedEnablement = _enablementParser.Match(_orderEnablementsString);
			if (!parsedEnablement.Success)
			{
				throw new ArgumentException("The unknown order enablement format :" + code);
			}

			aplyGEN0Section(parsedEnablement.Groups["GEN0"]);
			// Example: for "45;2,3.4,8", the GEN0 value 0x45 sets PARKED and ALGOFLAGGING, and
			// sets OCO only if SMART or OCO is enabled. Order type 2 then gets duration 0x3 with
			// instruction 0x4, and duration 0x8 with no instruction.
			parseOrdersBlocks(parsedEnablement);

			_suppportedOrderEnablementsString = createOrderEnablemetsString(true);
		}

		/// <summary>
		/// Creates a contract enablements.
		/// </summary>
		/// <param name="code">Enablements string (or enablements bitmap as IssueDetailsDynamicEnablements data member).</param>
		/// <param name="allowEverything">Flag to init all enablements bitmap by a specified string.</param>
		public ContractEnablement(bool allowEverything, string code) : this(allowEverything)
		{
			// Starts from the preset state of the private constructor. Only the SPREAD bit is
			// taken from code, and every other flag and order type keeps that preset.
			if (String.IsNullOrEmpty(code))
			{
				return;
			}

			// Match enablement string
			Match parsedEnablement = _enablementParser.Match(code);

			// Get sport bitmap from enablements string/bitmap
			int gen0Bitmap = parseStringAsInt32(parsedEnablement.Groups["GEN0"].Value);

			// Apply spread enablement from enablements string/bitmap to constructed bitmap
			_isSpreadContract = (gen0Bitmap & (int)Gen0.SPREAD) != 0;
			// If the regex did not match, the GEN0 group is empty, parseStringAsInt32 returns 0
			// and the contract counts as non-spread. Both strings are re-rendered so they carry
			// the new spread bit.
			_orderEnablementsString = createOrderEnablemetsString(false);
			_suppportedOrderEnablementsString = createOrderEnablemetsString(true);
		}

		/// <summary>
		/// Gives every EnablementsOrderType an all-or-nothing entry and sets the contract flags to
		/// allowEverything. In both cases it leaves SMART, OCO and algorithm flagging on and spread
		/// off, so DisallowEverything still renders the ALGOFLAGGING bit.
		/// </summary>
		private ContractEnablement(bool allowEverything)
		{
			foreach (EnablementsOrderType value in EnumHelper<EnablementsOrderType>.Values)
			{
				_orderTypeToEnablement.Add(value, new OrderTypeEnablement(allowEverything));
			}

			this._isSMARTEnabled = true;
			this._isOCOEnabled = true;
			this._tradingSupported = allowEverything;
			this._parkedSupported = allowEverything;
			this._orderPlacesOrderSupported = allowEverything;
			this._orderCancelsOrderSupported = allowEverything;
			this._goMarketSupported = allowEverything;
			this._isFI = allowEverything;
			this._isSpreadContract = false;
			this.IsAlgorithmFlaggingRequired = true;

			this._orderEnablementsString = createOrderEnablemetsString(false);
			this._suppportedOrderEnablementsString = createOrderEnablemetsString(true);
		}
		#endregion
		#endregion

		#region Properties
		public bool TradingSupported
		{
			get { return this._tradingSupported; }
		}

		public bool ParkedSupported
		{
			get { return this._parkedSupported; }
		}

		public bool OrderPlacesOrderSupported
		{
			get { return this._orderPlacesOrderSupported; }
		}

		public bool OrderCancelsOrderSupported
		{
			get { return this._orderCancelsOrderSupported; }
		}

		public bool GoMarketSupported
		{
			get { return this._goMarketSupported; }
		}

		/// <summary>
		/// Requires trading support and DAY without instructions on Market or SyntheticMarket. Each
		/// lookup may add an empty entry to _orderTypeToEnablement.
		/// </summary>
		public bool MarketDayOrdersSupported
		{
			get { return TradingSupported && (GetOrderTypeEnablements(EnablementsOrderType.Market).IsSupported(EnablementsOrderDuration.DAY, EnablementsOrderModifier.WITHOUTINSTRUCTIONS) ||
																				 GetOrderTypeEnablements(EnablementsOrderType.SyntheticMarket).IsSupported(EnablementsOrderDuration.DAY, EnablementsOrderModifier.WITHOUTINSTRUCTIONS)); }
		}

		public bool IsSpreadContract
		{
			get { return this._isSpreadContract; }
		}

		public bool IsFI
		{
			get { return this._isFI; }
		}

        public bool IsAlgorithmFlaggingRequired { get; private set; }

		public string OrderEnablementsString
		{
			get { return this._orderEnablementsString; }
		}

		public string SupportedOrderEnablementsString
		{
			get { return String.IsNullOrEmpty(this._suppportedOrderEnablementsString) ? _orderEnablementsString : _suppportedOrderEnablementsString; }
		}

		internal bool IsSMARTEnabled
		{
			get { return this._isSMARTEnabled; }
		}

		internal bool IsOCOEnabled
		{
			get { return this._isOCOEnabled; }
		}
		#endregion

		#region Parsing & Creating Methods
		/// <summary>
		/// Produces text _enablementParser accepts: the GEN0 bits in uppercase hex, then ';', the
		/// hex order type and the OrderTypeEnablement text for each type that has any duration.
		/// Example: parked plus OCO gives 0x1|0x4, so the string starts "5". An order type 2 whose
		/// modifier key 0 maps to durations 0x3 adds ";2,3".
		/// </summary>
		private string createOrderEnablemetsString(bool removeUnsupportedDurations)
		{
			StringBuilder sb = new StringBuilder();

			int gen0Bitmask= _parkedSupported ? (int)Gen0.PARKED : 0;
			gen0Bitmask |= _orderPlacesOrderSupported ? (int)Gen0.OPO : 0;
			gen0Bitmask |= _orderCancelsOrderSupported ? (int)Gen0.OCO : 0;
			gen0Bitmask |= _goMarketSupported ? (int)Gen0.GO_MARKET : 0;
			gen0Bitmask |= _isSpreadContract ? (int)Gen0.SPREAD : 0;
			gen0Bitmask |= _isFI ? (int)Gen0.FIXED_INCOME : 0;
			gen0Bitmask |= this.IsAlgorithmFlaggingRequired ? (int)Gen0.ALGOFLAGGING : 0;

			sb.Append(gen0Bitmask.ToString("X"));
			foreach (KeyValuePair<EnablementsOrderType, OrderTypeEnablement> pair in this._orderTypeToEnablement)
			{
				// Get order enablement
				OrderTypeEnablement orderEnablement = pair.Value;
				int orderId = (int)pair.Key;
				OrderTypeEnablement orderEnablmentToRender;

				if (removeUnsupportedDurations)
				{
					orderEnablmentToRender = new OrderTypeEnablement(false);
					orderEnablmentToRender.CombineWithFilter(orderEnablement, NOT_SUPPORTED_DURATIONS);
				}
				else
				{
					orderEnablmentToRender = orderEnablement;
				}

				// Tests the unfiltered enablement, so the same order types are emitted in both
				// string forms.
				if (orderEnablement.TradingSupported)
				{
					sb.Append(";")
						.Append(orderId.ToString("X"))
						.Append(orderEnablmentToRender.ToString());
				}
			}

			return sb.ToString();
		}

		private static string getStringForUnEnabled()
		{
			return "0";
		}

		/// <summary>
		/// Gets order type enablements by order type.
		/// </summary>
		/// <param name="orderType">Order type that identify enablements.</param>
		/// <remarks>
		/// Client code should use EnablementsOrderType to call GetOrderTypeEnablements method.
		/// </remarks>
		/// <returns>
		/// Order type enablements whose enabled durations and modifier have identifier order type.
		/// </returns>
		public OrderTypeEnablement GetOrderTypeEnablements(EnablementsOrderType orderType)
		{
			OrderTypeEnablement orderTypeEnablement;
			// A missing type gets an empty enablement that is stored, so later calls return the
			// same instance. Being empty, it has TradingSupported false and is not rendered.
			if (!this._orderTypeToEnablement.TryGetValue(orderType, out orderTypeEnablement))
			{
				orderTypeEnablement = new OrderTypeEnablement();
				this._orderTypeToEnablement.Add(orderType, orderTypeEnablement);
			}
			return orderTypeEnablement;
		}

		/// <summary>
		/// Merges every order type into a new instance, so IsSupported on the result tells whether
		/// any type allows a combination. As a side effect it stores empty entries for all missing
		/// types.
		/// </summary>
		public OrderTypeEnablement GetAllOrderTypesEnablements()
		{
			OrderTypeEnablement allOrderTypesEnablements = new OrderTypeEnablement(false);
			foreach (EnablementsOrderType orderType in EnumHelper<EnablementsOrderType>.Values)
			{
				allOrderTypesEnablements.Combine(GetOrderTypeEnablements(orderType));
			}
			return allOrderTypesEnablements;
		}

		/// <summary>
		/// Returns 0 for null, empty or non-hex text. Text longer than eight characters keeps only
		/// its last eight, so "1234567890" parses as 0x34567890. Eight digits starting 8 to F come
		/// out negative, since hex parsing into Int32 reads the bits as two's complement.
		/// </summary>
		private static Int32 parseStringAsInt32(String value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return 0;
			}

			// In case of wrong XML, constructor fed price scale instead of global enablements as hex string
			Int32 startOfEnablementsString = value.Length - 8;
			if (startOfEnablementsString > 0)
			{
				value = value.Substring(startOfEnablementsString);
			}

			Int32 result;
			if (!Int32.TryParse(value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out result))
			{
				return 0;
			}
			return result;
		}

		/// <summary>
		/// The regex returns every repetition of a group as one flat capture list. This method
		/// therefore walks the lists in parallel, one cursor per group, and assigns each capture to
		/// the span that contains its Index. Each OrderBlock takes the next OrderIndex, and
		/// Enablement captures are consumed while they start inside the block. Example: in
		/// "0;2,3.4,8", block "2,3.4,8" gets ",3.4" (Duration 3, ExecInst 4) and ",8" (Duration 8,
		/// no ExecInst).
		/// </summary>
		private void parseOrdersBlocks(Match parsedEnablement)
		{
			Group orderBlocks = parsedEnablement.Groups["OrderBlock"];
			Group orderIndexes = parsedEnablement.Groups["OrderIndex"];
			Group enablements = parsedEnablement.Groups["Enablement"];
			Group durations = parsedEnablement.Groups["Duration"];
			Group executionInstructionValues = parsedEnablement.Groups["ExecInst"];
			int currentIndex = 0;
			int currentEnablementIndex = 0;
			int currentDurationIndex = 0;
			int currentExecutionInstructionIndex = 0;
			foreach (Capture block in orderBlocks.Captures)
			{
				int blocksStartPos = block.Index;
				int blocksStopPos = block.Index + block.Length;
				int orderId = parseStringAsInt32(orderIndexes.Captures[currentIndex++].Value);
				// For each order must be entirely fit in one block.
				OrderTypeEnablement typeEnablement = new OrderTypeEnablement();
				this._orderTypeToEnablement.Add((EnablementsOrderType)orderId, typeEnablement);
				while (currentEnablementIndex < enablements.Captures.Count)
				{
					Capture currentEnablement = enablements.Captures[currentEnablementIndex];
					// Break if enablement is outside the block.
					if (currentEnablement.Index < blocksStartPos || currentEnablement.Index > blocksStopPos)
					{
						break;
					}

					int currentEnablementStart = currentEnablement.Index;
					int currentEnablementStop = currentEnablement.Index + currentEnablement.Length;

					string duration = findInnerCapture(durations, currentEnablementStart, currentEnablementStop, ref currentDurationIndex);
					// ExecInst is optional, so when the next ExecInst capture belongs to a later
					// enablement, findInnerCapture returns null and leaves its cursor in place.
					string excInst = findInnerCapture(executionInstructionValues, currentEnablementStart, currentEnablementStop, ref currentExecutionInstructionIndex);

					currentEnablementIndex++;

					if (String.IsNullOrEmpty(duration))
					{
						continue;
					}

					EnablementsOrderModifier modifier = getModifier(excInst);

					typeEnablement.AddEnablement((EnablementsOrderDuration)parseStringAsInt32(duration), modifier);
					// Only here does parsing turn trading on; a string with just a GEN0 section
					// leaves it false.
					this._tradingSupported = true;
				}
			}
		}

		/// <summary>
		/// A missing ExecInst means WITHOUTINSTRUCTIONS. With SMART disabled, any modifier other
		/// than WITHOUTINSTRUCTIONS or exactly AON is cut down to its AON bit, plus its TRAIL bit
		/// only when OCO is enabled. With SMART enabled, the parsed value is returned as is.
		/// </summary>
		private EnablementsOrderModifier getModifier(string execInstValue)
		{
			EnablementsOrderModifier modifier = (!String.IsNullOrEmpty(execInstValue))
												? (EnablementsOrderModifier)parseStringAsInt32(execInstValue)
												: EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
			if (!this._isSMARTEnabled && (modifier != EnablementsOrderModifier.WITHOUTINSTRUCTIONS) &&
					(modifier != EnablementsOrderModifier.AON))
			{
				EnablementsOrderModifier resultModifier = EnablementsOrderModifier.WITHOUTINSTRUCTIONS;
				resultModifier |= modifier & EnablementsOrderModifier.AON;
				if (this._isOCOEnabled)
				{
					resultModifier |= modifier & EnablementsOrderModifier.TRAIL;
				}
				return resultModifier;
			}
			else
			{
				return modifier;
			}
		}

		/// <summary>
		/// Takes the capture at searchIndex only if its Index lies within the inclusive span, then
		/// advances the cursor; otherwise it returns null without advancing. Captures come in match
		/// order, so checking only the next one is enough.
		/// </summary>
		private static String findInnerCapture(Group captures, int startPosition, int stopPosition, ref int searchIndex)
		{
			string currentElement = null;
			if (searchIndex < captures.Captures.Count)
			{
				Capture capture = captures.Captures[searchIndex];
				if ((capture.Index >= startPosition) && (capture.Index <= stopPosition))
				{
					currentElement = capture.Value;
					searchIndex++;
				}
			}
			return currentElement;
		}

		/// <summary>
		/// OPO and OCO count only when SMART or OCO is enabled, while the other flags copy their
		/// bits directly. A GEN0 that fails hex parsing acts as zero and clears every flag.
		/// </summary>
		private void aplyGEN0Section(Capture gen0)
		{
			int gen0Bitmapt = parseStringAsInt32(gen0.Value);
			this._parkedSupported = (gen0Bitmapt & (int) Gen0.PARKED) != 0;
			this._orderPlacesOrderSupported = (gen0Bitmapt & (int) Gen0.OPO) != 0 && (IsSMARTEnabled || IsOCOEnabled);
			this._orderCancelsOrderSupported = (gen0Bitmapt & (int) Gen0.OCO) != 0 && (IsSMARTEnabled || IsOCOEnabled);
			this._goMarketSupported = (gen0Bitmapt & (int) Gen0.GO_MARKET) != 0;
			this._isSpreadContract = (gen0Bitmapt & (int) Gen0.SPREAD) != 0;
			this._isFI = (gen0Bitmapt & (int) Gen0.FIXED_INCOME) != 0;
			this.IsAlgorithmFlaggingRequired = (gen0Bitmapt & (int)Gen0.ALGOFLAGGING) != 0;
		}
		#endregion

		#region Storage
		private bool _tradingSupported;
		private bool _parkedSupported;
		private bool _orderPlacesOrderSupported;
		private bool _orderCancelsOrderSupported;
		private bool _goMarketSupported;
		private bool _isSpreadContract;
		private bool _isFI;

		private readonly string _orderEnablementsString;
		private readonly string _suppportedOrderEnablementsString;
		private readonly bool _isSMARTEnabled;
		private readonly bool _isOCOEnabled;
		/// <summary>
		/// Keyed by order type; filled by parsing or the preset constructor, and lazily by
		/// GetOrderTypeEnablements. Its enumeration order sets the block order in rendered strings.
		/// </summary>
		private readonly IDictionary<EnablementsOrderType, OrderTypeEnablement> _orderTypeToEnablement = new Dictionary<EnablementsOrderType, OrderTypeEnablement>(EnumHelper<EnablementsOrderType>.Size);
		#endregion

		#region Auxiliary Inner Classes
		/// <summary>
		/// Compiled once and shared by all instances. ExplicitCapture keeps only the named groups,
		/// and IgnoreCase admits lowercase hex, which parseStringAsInt32 also accepts. AlgoList
		/// must match for a string to validate, but its captures are never read.
		/// </summary>
		static ContractEnablement()
		{
			_enablementParser = new Regex(
				@"^
                (?<GEN0>[0-9A-F]+)                          #GEN0 section 
                (                                           #Set of order block
                    ;(?<OrderBlock>
                        (?<OrderIndex>[0-9A-F]+)            #Order type
                        (?<Enablement>,                     #Group of  duration.execInst
                            (?<Duration>[0-9A-F]+)          #Duration
                            (\.(?<ExecInst>[0-9A-F]+)?)?    #Possible Execution instruction
                            (\.(?<AlgoList>[0-9A-F:]+))?    #List of Possible GW Algorithmic orders
                        )+
                    )                                       #End of Order block group
                )*                                          #Some order blocks
            $", RegexOptions.IgnorePatternWhitespace | RegexOptions.ExplicitCapture | RegexOptions.Compiled |
												RegexOptions.Singleline | RegexOptions.IgnoreCase);
		}
		#endregion
	}

}
