using UnityEngine;
using UnityEngine.UI;

namespace GarneNo
{
    // Keeps a GridLayoutGroup's column count fixed by sizing its cells to whatever
    // width the container settles at.
    public class MC_CategoryGrid : MonoBehaviour
    {
        public int Columns = 7;
        public float RowHeight = 40f;

        private void LateUpdate()
        {
            var grid = GetComponent<GridLayoutGroup>();
            var rt = (RectTransform)transform;
            if (grid == null || rt.rect.width <= 0f) return;

            // With width 700, horizontal padding 20 and spacing 5, each cell is (700 - 20 - 30) /
            // 7 ≈ 92.9.
            float cell = (rt.rect.width - grid.padding.horizontal
                          - grid.spacing.x * (Columns - 1)) / Columns;
            // Cells are never narrower than 20, so a narrow container overflows instead.
            var size = new Vector2(Mathf.Max(20f, cell), RowHeight);
            if (grid.cellSize != size) grid.cellSize = size;
        }
    }
}
