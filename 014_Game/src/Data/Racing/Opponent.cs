using Ixtarex.Engine.TableLoader;

namespace Game.Data.Racing
{
    /// <summary>
    /// Equality and hashing both use Id, which is OpponentID, so two rows with the same ID count as
    /// the same opponent.
    /// </summary>
    public class Opponent : Game.Data.Generic.BaseData, GenericElement<string>
    {
		/// <summary>
		/// The inner ID.
		/// </summary>
		public string Id { get { return OpponentID; } }
		/// <summary>
        /// The opponent car identifier.
        /// </summary>
		public Game.Data.Cars.Cells.CarCell OpponentCarID { get; set; }
        /// <summary>
        /// The opponent car.
        /// </summary>
		public Game.Data.Cars.Car OpponentCar { get { return OpponentCarID == null ? null : OpponentCarID.Data; } }
		/// <summary>
		/// The unique opponent ID
		/// </summary>
		public string OpponentID { get; set; } = string.Empty;
		/// <summary>
		/// The name of the custom opponent
		/// </summary>
		public string OpponentName { get; set; } = string.Empty;
		/// <summary>
		/// The racing preset ID
		/// </summary>
		public string PresetID { get; set; } = string.Empty;
		/// <summary>
		/// The crew name
		/// </summary>
		public string RaceCrew{ get; set; } = string.Empty;

		public override bool Equals(object obj)
		{
			Opponent opponent = obj as Opponent;
			// Id comes from OpponentID. If OpponentID is set to null, this call throws.
			return opponent != null && opponent.Id.Equals(Id);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
