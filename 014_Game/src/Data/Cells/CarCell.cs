namespace Game.Data.Cells
{
  public class CarCell : Generic.Cells.GameDataCell<Car>
  {
    #region Constructors

    public CarCell() : base() { }
    public CarCell(string id) : base(id) { }
    public CarCell(CarCell other) : base(other) { }

    #endregion

    // reimplement this function to be called by base.Data.
    protected override Utils.GameData<Car> GetGameData() =>
      Cars.Table.GetByKey(Value);

  }
}
