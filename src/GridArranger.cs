/*
 * Builds and lays out a square grid of slot objects under this transform, either from the
 * inspector context menu or from a call. Children are placed in sibling order, row by row, one
 * unit apart, shifted by gridOffset and set to a fixed local z.
 */
using UnityEngine;

public class GridArranger : MonoBehaviour
{
    [Space]
    public int gridSquaredSide;

    [Space]
    public Vector2 gridOffset;

    [Space]
    public float fixedZDistance;

    public GameObject gridSlotPrefab;

    [ContextMenu("Arrange grid")]
    public void ArrangeGrid()
    {
        // Slots are spawned on the first call only; later calls lay the existing ones again.
        if (transform.childCount == 0)
        {
            SpawnRequiredSlots();
        }

        int counter = 0;
        foreach (Transform child in transform)
        {
            // Integer division gives row-by-row placement. With gridSquaredSide 8, the child at
            // index 10 goes to x = 2 + gridOffset.x and y = 1 + gridOffset.y. A gridSquaredSide of
            // 0 throws DivideByZeroException.
            float xPosition = (counter % gridSquaredSide + gridOffset.x);
            float yPosition = (counter / gridSquaredSide + gridOffset.y);
            child.localPosition = new Vector3()
            {
                x = xPosition,
                y = yPosition,
                z = fixedZDistance
            };

            counter++;
        }
    }

    public void SpawnRequiredSlots()
    {
        for (int i = 0; i < Constants.GRID_SIZE; i++)
        {
            for (int j = 0; j < Constants.GRID_SIZE; j++)
            {
                // Instantiating under transform appends each slot as the last child, so sibling
                // order matches (i, j) order. When gridSquaredSide equals Constants.GRID_SIZE,
                // ArrangeGrid then places row i, column j at x = j, y = i before offsets.
                GameObject gridSlotGO = GameObject.Instantiate(gridSlotPrefab, transform);
                gridSlotGO.name += " - (" + i + ", " + j + ")";

                GridSlot gridSlot = gridSlotGO.GetComponent<GridSlot>();
                if (gridSlot != null)
                {
                    gridSlot.row = i;
                    gridSlot.column = j;
                }
            }
        }
    }
}
