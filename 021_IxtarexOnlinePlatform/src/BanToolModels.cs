/*
 * Defines fixed catalogs of ban-tool reasons and actions as class instances with numeric ids, plus
 * operation codes that wrap strings, and a plain record for a suspicious user. Reasons and actions
 * convert to int through Id and back by searching their static list, while operation codes convert
 * from any string. BanToolApi sends the ids of the reason and action it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EngineOnline.OnlinePlatform;

namespace Ixtarex.OnlinePlatform
{
	public class BanToolSuspiciousUser
	{
		public Credential Anonymous { get; set; }
		public int GGI { get; set; }
		public int Version { get; set; }
		public string ClientId { get; set; }
		public string Environnement { get; set; }
	}

	/// <summary>
	/// Instances exist only as the static fields below, because both constructors are private.
	/// </summary>
	public class BanToolReason
	{
		public int Id { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		private BanToolReason() { } // made private to prevent this constructor to be used outside the object

		private BanToolReason(int id, string name, string description)
		{
			Id = id;
			Name = name;
			Description = description;
		}

		static public BanToolReason CurrencyThresholds = new BanToolReason(1, "Currency Thresholds", "Currency Thresholds");
		static public BanToolReason CurrencyBalance = new BanToolReason(2, "Currency Balance", "Currency Balance");
		static public BanToolReason TimeTampering = new BanToolReason(3, "Time Tampering", "Time Tampering");
		static public BanToolReason ChainedIAPs = new BanToolReason(4, "Chained IAPs", "Chained IAPs");
		static public BanToolReason IAPDiscrepancies = new BanToolReason(5, "IAP Discrepancies", "IAP Discrepancies");
		static public BanToolReason PreHackedBuilds = new BanToolReason(6, "Pre-hacked Builds", "Pre-hacked Builds");
		static public BanToolReason ZoroUsersHackedbuilds = new BanToolReason(7, "Zoro Users(Hacked builds)", "Zoro Users(Hacked builds)");
		static public BanToolReason NoZoroEvents = new BanToolReason(8, "No Zoro events", "No Zoro events");
		static public BanToolReason ChatModeration = new BanToolReason(9, "Chat moderation", "Chat moderation");

		/// <summary>
		/// Static initializers run in text order, so this list must stay below the fields; declared
		/// above them, it would hold nulls.
		/// </summary>
		static public List<BanToolReason> Reasons = new List<BanToolReason>() { CurrencyThresholds, CurrencyBalance, TimeTampering, ChainedIAPs, IAPDiscrepancies, PreHackedBuilds, ZoroUsersHackedbuilds, NoZoroEvents, ChatModeration };

		/// <summary>
		/// A null reference throws NullReferenceException, since Id is read directly.
		/// </summary>
		public static implicit operator int(BanToolReason banToolReason)
		{
			return banToolReason.Id;
		}
		/// <summary>
		/// First throws InvalidOperationException when no reason has the id, e.g. 10; ids 1 to 9
		/// each match one entry.
		/// </summary>
		public static implicit operator BanToolReason(int banToolReasonId)
		{
			return BanToolReason.Reasons.First(x => (x.Id == banToolReasonId));
		}

		/// <summary>
		/// Returns the display name, e.g. "Time Tampering", not the id.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}

	public class BanToolAction
	{
		public int Id { get; private set; }
		public string Name { get; private set; }
		public string Code { get; private set; }
		private BanToolAction() { } // made private to prevent this constructor to be used outside the object

		private BanToolAction(int id, string name, string code)
		{
			Id = id;
			Name = name;
			Code = code;
		}

		static public BanToolAction Ban = new BanToolAction(1, "Ban action", "ban");
		static public BanToolAction Unban = new BanToolAction(2, "Unban action", "unban");
		static public BanToolAction ExceptFromBanning = new BanToolAction(3, "Except from banning action", "except_from_banning");
		static public BanToolAction CustomAction = new BanToolAction(4, "Custom action", "custom_actions");
		static public BanToolAction UnexceptFromBanning = new BanToolAction(5, "Un-except from banning action", "un_except_from_banning");

		/// <summary>
		/// The lookup source for int-to-action conversion; like Reasons it must follow the fields
		/// it lists.
		/// </summary>
		static public List<BanToolAction> Actions = new List<BanToolAction>() { Ban, Unban, ExceptFromBanning, CustomAction, UnexceptFromBanning };

		public static implicit operator int(BanToolAction banToolActions)
		{
			return banToolActions.Id;
		}
		/// <summary>
		/// An id outside 1 to 5 makes First throw InvalidOperationException.
		/// </summary>
		public static implicit operator BanToolAction(int banToolAccountOperationCodeId)
		{
			return BanToolAction.Actions.First(x => (x.Id == banToolAccountOperationCodeId));
		}

		/// <summary>
		/// Returns the code rather than the name, e.g. Ban gives "ban".
		/// </summary>
		public override string ToString()
		{
			return Code;
		}
	}

	/// <summary>
	/// Unlike the two catalogs above, any string converts to a new instance, and with no Equals
	/// override two instances holding "ban" are not equal by reference.
	/// </summary>
	public class BanToolAccountOperationCode
	{
		public string AccountOperationCode { get; private set; }
		private BanToolAccountOperationCode() { } // made private to prevent this constructor to be used outside the object

		private BanToolAccountOperationCode(string acccountOperationCode)
		{
			AccountOperationCode = acccountOperationCode;
		}

		static public BanToolAccountOperationCode Ban = new BanToolAccountOperationCode("ban");
		static public BanToolAccountOperationCode Unban = new BanToolAccountOperationCode("unban");
		static public BanToolAccountOperationCode SeshatBan = new BanToolAccountOperationCode("seshat_ban");
		static public BanToolAccountOperationCode SeshatUnban = new BanToolAccountOperationCode("seshat_unban");
		static public BanToolAccountOperationCode ChangeStatus = new BanToolAccountOperationCode("change_status");
		static public BanToolAccountOperationCode RemoveFromTles = new BanToolAccountOperationCode("remove_from_tles");
		static public BanToolAccountOperationCode ExceptFromBanning = new BanToolAccountOperationCode("except_from_banning");
		static public BanToolAccountOperationCode ResetProgress = new BanToolAccountOperationCode("reset_progress");
		static public BanToolAccountOperationCode ChangeOffenseCount = new BanToolAccountOperationCode("change_offence_count");

		public static implicit operator string(BanToolAccountOperationCode banToolAccountOperationCode)
		{
			return banToolAccountOperationCode.AccountOperationCode;
		}
		public static implicit operator BanToolAccountOperationCode(string banToolAccountOperationCode)
		{
			return new BanToolAccountOperationCode(banToolAccountOperationCode);
		}

		public override string ToString()
		{
			return AccountOperationCode;
		}
	}
}
