/*
 * Checks the board's rules through GameplayManager: which full rows and columns count as blasts,
 * whether a shape still fits, how shapes are rotated, what a blast destroys, how points are scored
 * and how a combo label moves. BoardTests shares one started game across all its tests through the
 * class fixture. Each test instance therefore clears the grid first, then lays its own pieces with
 * the Fill helpers. Global state a test moves, such as the object pool's position, is put back
 * before the test ends. ScoreBeforeAnyRoundTests starts a game without a round to check scoring
 * from that state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A game started as the player starts it; each test clears the board GridArranger laid and
// GameplayManager.AddGridSlot registered, and puts its own pieces on it.
public class BoardFixture
{
    public BoardFixture()
    {
        TestGame.Start();
        TestGame.StartRound();
    }
}

public class BoardTests : IClassFixture<BoardFixture>
{
    /// <summary>
    /// Read when each test instance is built, after the fixture's constructor has started the game,
    /// so the singleton already exists.
    /// </summary>
    private GameplayManager _gameplay = GameplayManager.instance;

    public BoardTests(BoardFixture fixture)
    {
        // Runs before every test because the fixture, and with it the board, is shared by all
        // tests of this class. Without it, pieces from an earlier test could complete lines here.
        _gameplay.ResetAndClearGrid();
        Game.Wait(0.05f);
    }

    private void Fill(int row, int column)
    {
        _gameplay.CreateRegularPieceAtGridSlot(PieceColor.Blue, _gameplay.GetGridSlot(row, column));
    }

    /// <summary>
    /// The default of -1 matches no column, so FillRow(3) fills every slot of row 3 and FillRow(5,
    /// skipColumn: 4) leaves exactly one gap.
    /// </summary>
    private void FillRow(int row, int skipColumn = -1)
    {
        for (int column = 0; column < Constants.GRID_SIZE; column++)
        {
            if (column != skipColumn)
            {
                Fill(row, column);
            }
        }
    }

    /// <summary>
    /// Slots that already hold a regular piece are skipped, so FillColumn(6) after FillRow(3)
    /// leaves the crossing slot (3, 6) with one piece instead of stacking a second on it.
    /// </summary>
    private void FillColumn(int column, int skipRow = -1)
    {
        for (int row = 0; row < Constants.GRID_SIZE; row++)
        {
            if (row != skipRow && !_gameplay.GetGridSlot(row, column).HasRegularPiece())
            {
                Fill(row, column);
            }
        }
    }

    private MultiplierPieceData Multiplier(int row, int column, int multiplier)
    {
        return _gameplay.CreateMultiplierPieceDataAtGridSlot(multiplier, 15, _gameplay.GetGridSlot(row, column));
    }

    [Fact]
    public void GetCurrentBlasts_FindsFullRowsAndColumns()
    {
        Assert.Empty(_gameplay.GetCurrentBlasts());

        FillRow(3);
        BlastData row = Assert.Single(_gameplay.GetCurrentBlasts());
        Assert.Equal(BlastOrientation.Horizontal, row.blastOrientation);
        Assert.Equal(3, row.position);
        // A full line is taken to be ten slots, so these tests rely on Constants.GRID_SIZE being
        // 10.
        Assert.Equal(10, row.gridSlotsToBlast.Count);
        Assert.All(row.gridSlotsToBlast, slot => Assert.Equal(3, slot.row));
        Assert.Equal(1, row.multiplier);

        FillColumn(6);
        List<BlastData> blasts = _gameplay.GetCurrentBlasts();
        Assert.Equal(2, blasts.Count);
        BlastData column = blasts.Single(b => b.blastOrientation == BlastOrientation.Vertical);
        Assert.Equal(6, column.position);
        Assert.All(column.gridSlotsToBlast, slot => Assert.Equal(6, slot.column));
        // The crossing slot (3, 6) belongs to both blasts, so one slot can be in two lines at
        // once.
        Assert.Contains(_gameplay.GetGridSlot(3, 6), column.gridSlotsToBlast);
    }

    [Fact]
    public void GetCurrentBlasts_ColumnAloneAndPendingPlayerSlots()
    {
        FillColumn(2, skipRow: 7);
        Assert.Empty(_gameplay.GetCurrentBlasts());

        // The slot the dragged shape would fill completes the column in the preview.
        BlastData preview = Assert.Single(_gameplay.GetCurrentBlasts(new List<GridSlot> { _gameplay.GetGridSlot(7, 2) }));
        Assert.Equal(BlastOrientation.Vertical, preview.blastOrientation);
        // The pending slot completes the column, yet the blast lists nine slots, one fewer than a
        // full line.
        Assert.Equal(9, preview.gridSlotsToBlast.Count);
    }

    [Fact]
    public void GetCurrentBlasts_MultiplierUnderPieceRaisesTheLine_MultiplierAloneDoesNotFillIt()
    {
        Multiplier(5, 4, 3);
        FillRow(5, skipColumn: 4);
        // A multiplier on (5, 4) does not fill that slot, so with the other nine pieces placed the
        // row is still incomplete.
        Assert.Empty(_gameplay.GetCurrentBlasts());

        Fill(5, 4);
        BlastData blast = Assert.Single(_gameplay.GetCurrentBlasts());
        // Once a regular piece covers the multiplier, the row blasts with the multiplier's 3
        // instead of the plain 1 seen for row 3 earlier.
        Assert.Equal(3, blast.multiplier);
    }

    [Fact]
    public void CanPlacePiece_NeedsRoomForTheWholeShape()
    {
        PieceGroupMaster square = PieceGroupMasterProvider.instance.GetPieceGroupMaster(PieceGroupShape.Square2, Rotation.Rotation_0);
        PieceGroupMaster single = PieceGroupMasterProvider.instance.GetPieceGroupMaster(PieceGroupShape.Single, Rotation.Rotation_0);

        // Everything taken but a 2 x 2 hole at the top right
        for (int row = 0; row < Constants.GRID_SIZE; row++)
        {
            for (int column = 0; column < Constants.GRID_SIZE; column++)
            {
                // Only slots whose row and column are both 8 or above stay empty: (8, 8), (8, 9),
                // (9, 8) and (9, 9).
                if (row < 8 || column < 8)
                {
                    Fill(row, column);
                }
            }
        }
        Assert.True(_gameplay.CanPlacePiece(square));

        // Taking (9, 9) leaves three free slots in an L, which a single cell fits but a 2 x 2
        // square no longer does.
        Fill(9, 9);
        Assert.False(_gameplay.CanPlacePiece(square));
        Assert.True(_gameplay.CanPlacePiece(single));
    }

    [Fact]
    public void PieceGroupMasterProvider_BuildsTheValidRotationsFromTheData()
    {
        PieceGroupMasterProvider provider = PieceGroupMasterProvider.instance;

        List<PieceGroupMaster> line = provider.GetAllPieceGroupMastersByShape(PieceGroupShape.Line3);
        // Line3 has only two distinct rotations. In Rotation_1 it is three rows of one cell each,
        // a vertical line.
        Assert.Equal(new[] { Rotation.Rotation_0, Rotation.Rotation_1 }, line.Select(m => m.rotation));
        Assert.Equal(3, line[1].piecesStructure.Count);
        Assert.Single(line[1].piecesStructure[0]);

        PieceGroupMaster l3 = provider.GetPieceGroupMaster(PieceGroupShape.L3, Rotation.Rotation_0);
        PieceGroupMaster l3Turned = provider.GetPieceGroupMaster(PieceGroupShape.L3, Rotation.Rotation_1);
        // A quarter turn clockwise: the bottom-left cell becomes the top-left one.
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                // Cell (i, j) of the turned shape equals cell (1 - j, i) of the unturned one. With
                // i = 0 and j = 0 that reads (1, 0).
                Assert.Equal(l3.IsPiece(1 - j, i), l3Turned.IsPiece(i, j));
            }
        }

        Assert.Single(provider.GetAllPieceGroupMastersByShape(PieceGroupShape.Square2));
        // Only Rotation_0 is built for the square, so asking for any other rotation throws
        // KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => provider.GetPieceGroupMaster(PieceGroupShape.Square2, Rotation.Rotation_1));
    }

    [Fact]
    public void ReceiveBlastDamage_DestroysThePieceAndTheMultiplierUnderIt()
    {
        GridSlot slot = _gameplay.GetGridSlot(2, 2);
        MultiplierPieceData multiplier = Multiplier(2, 2, 2);
        Fill(2, 2);
        PieceData regular = slot.GetPieceDataByPieceType(PieceType.Regular);

        List<PieceData> destroyed = slot.ReceiveBlastDamage();

        Assert.Equal(2, destroyed.Count);
        Assert.Contains(regular, destroyed);
        Assert.Contains(multiplier, destroyed);
        // The test destroys every returned piece itself before it expects the slot to be empty and
        // free for a player piece.
        foreach (PieceData piece in destroyed)
        {
            piece.Destroy();
        }
        Assert.Empty(slot.pieces);
        Assert.True(slot.IsAvailableForPlayerPiece());
    }

    [Fact]
    public void ScoreController_PointsForPlacedCellsAndForALineWithAMultiplier()
    {
        // With these values, three placed cells score 3 x 2 = 6 and one row over a x2 multiplier
        // scores 10 x 2 = 20, giving the 6 and 26 asserted below.
        BalanceParameters.parameters.scoringParameters = new ScoringParameters { placeBlock_pointsPerCell = 2, blast_pointsPerRowColumn = 10 };
        ScoreController score = _gameplay.scoreController;
        score.Init();

        List<PieceAuxiliarData> placed = new List<PieceAuxiliarData>();
        for (int column = 0; column < 3; column++)
        {
            placed.Add(new PieceAuxiliarData { pieceType = PieceType.Regular, pieceColor = PieceColor.Blue, gridSlot = _gameplay.GetGridSlot(0, column), multiplier = 1 });
        }
        _gameplay.OnPieceGroupPutInGrid(placed);
        Assert.Equal(6, score.score);

        // A row over a x2 multiplier, resolved as the game resolves a move
        Multiplier(4, 7, 2);
        FillRow(4);
        // Resolves the board as a finished move does. The score and the removal of the blasted
        // multiplier arrive later, so both are polled for up to five seconds.
        _gameplay.OnJokerMovementSuccess();
        Assert.True(TestGame.WaitFor(() => score.score > 6, 5));
        Assert.Equal(6 + 20, score.score);
        Assert.True(TestGame.WaitFor(() => !_gameplay.GetGridSlot(4, 7).pieces.Any(), 5));
    }

    [Fact]
    public void AComboRisesByItsMovementUnderAMovedParent()
    {
        Transform pool = _gameplay.scoreController.objectPool.transform;
        // The pool is lifted to y = 3 so that a combo placed relative to its parent would end at a
        // different height from one placed in world space.
        pool.position = new Vector3(0, 3, 0);
        try
        {
            _gameplay.scoreController.ShowComboAt(2, new Vector3(4, 4, 0));
            Transform combo = pool.GetComponentsInChildren<FloatingBlastComboAnimation>().Single().transform;
            Game.Wait(1);
            // Shown at world y = 4 and risen by 1 after one second, the combo sits at y = 5. Had
            // the pool's offset of 3 been added, it would be at 8.
            Assert.Equal(5f, combo.position.y, 3);
        }
        finally
        {
            // The pool belongs to the shared game, so its position is restored even when an
            // assertion fails.
            pool.position = Vector3.zero;
        }
    }
}

public class ScoreBeforeAnyRoundTests
{
    [Fact]
    public void InitBeforeTheFirstRoundStillCountsThePlacedCells()
    {
        // Only Start is called, with no StartRound, so Init and scoring run before any round has
        // begun.
        TestGame.Start();
        GameplayManager gameplay = GameplayManager.instance;
        gameplay.scoreController.Init();
        gameplay.OnPieceGroupPutInGrid(new List<PieceAuxiliarData> { new PieceAuxiliarData { pieceType = PieceType.Regular, pieceColor = PieceColor.Blue, gridSlot = gameplay.gridSlotBehaviourList[0], multiplier = 1 } });
        Assert.Equal(1, gameplay.scoreController.score);
    }
}
