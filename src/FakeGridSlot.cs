/// <summary>
/// Snapshot of a GridSlot's cell and two state checks, copied at construction so later changes to
/// the slot do not show in it. IsSame compares only row and column, so two snapshots of one slot
/// match even when their flags differ.
/// </summary>
public struct FakeGridSlot
{
    public int row;
    public int column;
    public bool hasRegularPiece;
    public bool isBlastable;

    public FakeGridSlot(GridSlot gridSlot)
    {
        row = gridSlot.row;
        column = gridSlot.column;
        hasRegularPiece = gridSlot.HasRegularPiece();
        isBlastable = gridSlot.IsBlastable();
    }

    public bool IsSame(FakeGridSlot fakeGridSlot)
    {
        return fakeGridSlot.row == row && fakeGridSlot.column == column;
    }

    public override string ToString()
    {
        return "(" + row + ", " + column + ") -> hasRegularPiece: " + hasRegularPiece + " - isBlastable: " + isBlastable;
    }
}
