/*
 * Runs in the editor too and each frame scales the grid's cell size and spacing by screen height
 * over 600. At 900 pixels a 100-unit cell becomes 150.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
[RequireComponent(typeof(GridLayoutGroup))]
public class ScaleGridLayoutGroupWithScreenHeight : MonoBehaviour
{
    public float cellSizeX = 100;
    public float cellSizeY = 100;
    public float cellSpacingX;
    public float cellSpacingY;
    GridLayoutGroup layout;

    void Start()
    {
        layout = GetComponent<GridLayoutGroup>();
    }

    void Update()
    {
        layout.cellSize = new Vector2(cellSizeX * Screen.height / 600.0f, cellSizeY * Screen.height / 600.0f);
        layout.spacing = new Vector2(cellSpacingX * Screen.height / 600.0f, cellSpacingY * Screen.height / 600.0f);
    }
}
