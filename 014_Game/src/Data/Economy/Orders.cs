/*
 * Lazily loads and caches the order board tables for parameters, customers and customer flavours.
 */
using Game.UI;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using static Ixtarex.Engine.World;
using Newtonsoft.Json;
using System.Linq;

namespace Game.Data.Economy
{
	public static class Orders
	{
		private static GameDataTableList<OrderParameters> _parametersTable;
		public static GameDataTableList<OrderParameters> ParametersTable
		{
			get { return _parametersTable ?? (_parametersTable = GameDatabase.FindList<OrderParameters>("OrderBoard_Params")); }
		}

		private static OrderParameters _parameters;
		public static OrderParameters Parameters
		{
			// Caches the first parameters row, or Empty when the table is missing or empty. Once
			// set it is never re-read, unlike the table getters, which retry while their result is
			// null.
			get { return _parameters ?? (_parameters = ParametersTable?.FirstOrDefault() ?? OrderParameters.Empty); }
		}

		private static GameDataTableList<OrderCustomer> _customers;
		public static GameDataTableList<OrderCustomer> Customers
		{
			get { return _customers ?? (_customers = GameDatabase.FindList<OrderCustomer>("OrderBoard_Customers")); }
		}

		private static GameDataTableList<OrderCustomerFlavor> _customerFlavors;
		public static GameDataTableList<OrderCustomerFlavor> CustomerFlavors
		{
			get { return _customerFlavors ?? (_customerFlavors = GameDatabase.FindList<OrderCustomerFlavor>("OrderBoard_CustomerFlavors")); }
		}
	}
}
