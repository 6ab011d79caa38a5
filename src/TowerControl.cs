/*
 * Builds the tower floor by floor, with TowerHeight counting the floors placed and setting each
 * new floor's height. GenerateStage(Block[]) lays blocks on a grid of UnitXLenght by UnitYLenght
 * cells, each at its given cell or a random free one, and turns each block into a Shape with its
 * own joint object. The other builders drop in a whole prefab as one floor, and every builder
 * raises TowerHeight by one so the next floor goes above.
 */
using UnityEngine;

/// <summary>
/// A rectangle of grid cells whose position is its lowest x and y cell; the two-size constructor
/// asks for a random free position with State -1.
/// </summary>
public struct Block
{
	public int SizeX;
	public int SizeY;
	public int PosX;
	public int PosY;
	public int State; // 0 = normal, 1 = special, -1 = random special

	public bool RandomPosition;

	public Block (int sizeX, int sizeY, int posX, int posY, int state)
	{
		SizeX = sizeX;
		SizeY = sizeY;
		PosX = posX;
		PosY = posY;
		State = state;

		RandomPosition = false;
	}

	public Block (int sizeX, int sizeY)
	{
		SizeX = sizeX;
		SizeY = sizeY;
		PosX = 0;
		PosY = 0;
		State = -1;

		RandomPosition = true;
	}
}

public class TowerControl : MonoBehaviour {

	public static TowerControl Control;

	[HideInInspector]
	public int TowerHeight;
	public float TowerStageHeight = 42.35f;
	public float TowerStageWidth = 42.35f;
	public float Chamfer = 0.5f;
	public int UnitXLenght = 16;
	public int UnitYLenght = 16;
	public float UnitSize = 5f;

	public GameObject[] TowerBases;
	public GameObject[] TowerStages;
	public bool[] StageGridOccupation;
	public Color[] LightColors;

	public GameObject[] SpecialStagePrefab;
	public GameObject TowerBackgroundPrefab;
	public GameObject LightPrefab;
	public Texture TowerBackGroundTexture;
    public GameObject[] VehiculePrefabs;

	/// <summary>
	/// GenerateStage writes the chosen positions back into this array.
	/// </summary>
	public Block[] RandomStage = new Block[]{new Block(4,4),
		new Block(3,2), new Block(2,2), new Block(4,1), new Block(3,1), new Block(2,1),
		new Block(2,3), new Block(2,2), new Block(1,4), new Block(1,3), new Block(1,2),
		new Block(2,3), new Block(2,2), new Block(1,4), new Block(1,3), new Block(1,2)
	};

	/// <summary>
	/// Fixed layout for the first floor; the first block covers cells x 2..13, y 0..1. Fixed blocks
	/// are never tested against the grid, so their cells must lie inside it.
	/// </summary>
	public Block[] BaseStage = new Block[]{new Block(12,2, 2,0, 0),
		new Block(4,2, 4,2, 0), new Block(4,2, 8,2, 0),
		new Block(4,2, 6,4, 0), new Block(2,4, 7,8, 0), new Block(2,4, 3,12, 0), new Block(2,4, 11,12, 0)
	};


	void Awake () {

		if (Control == null)
		{
			DontDestroyOnLoad(gameObject);
			Control = this;
		}
		else if (Control != this)
		{
			Destroy(gameObject);
		}

		// Derived values overwrite the inspector fields: 16 cells × 5 units gives an 80-unit floor.
		TowerStageHeight = UnitYLenght * UnitSize;
		TowerStageWidth = UnitXLenght * UnitSize;
	}

	void Start()
	{
		GenerateStage(BaseStage);
	}

	#region OWN

	void ResetStageGrid()
	{
		// The grid is column-major: cell (x, y) is at x*UnitYLenght + y, so 16×16 cell (3,2) is at
		// 50.
		StageGridOccupation = new bool[UnitXLenght * UnitYLenght];
		for (int i = 0; i < StageGridOccupation.Length ; i++)
        {
            StageGridOccupation[i] = false;
        }
	}

	/// <summary>
	/// Collects every free position and picks one at random with equal odds: a 4×4 piece on a 16×16
	/// grid has 13×13 = 169 candidates.
	/// </summary>
	Vector2 PlacePiece(int XSize, int YSize)
	{

		System.Collections.Generic.List<Vector2> FreePositions = new System.Collections.Generic.List<Vector2>();

		// Every position where the piece lies wholly inside the grid, up to the last column and row.
		for (int X = 0; X <= UnitXLenght - XSize; X++)
		{
			for (int Y = 0; Y <= UnitYLenght - YSize; Y++)
			{
				if (TestFit(XSize, YSize, X, Y))
				{
					FreePositions.Add(new Vector2(X, Y));
				}
			}
		}

		if (FreePositions.Count > 0)
		{
			return FreePositions[Random.Range(0, FreePositions.Count)];
		}
		else
		{
			// (-1,-1) means no room; the piece is then left out of the floor.
			return new Vector2(-1, -1);
		}
	}

	/// <summary>
	/// True when no cell of the XSize×YSize rectangle from this corner is taken; the caller keeps
	/// the rectangle inside the grid.
	/// </summary>
	bool TestFit(int XSize, int YSize, int XPosition, int YPosition)
	{
		for (int X = 0; X < XSize; X++)
		{
			for (int Y = 0; Y < YSize; Y++)
			{
				if (StageGridOccupation[(XPosition + X) * UnitYLenght + (YPosition + Y)])
				{
					return false;
				}
			}
		}
		return true;
	}

	void FillGrid(int XSize, int YSize, int XPosition, int YPosition)
	{
		for (int X = 0; X < XSize; X++)
		{
			for (int Y = 0; Y < YSize; Y++)
			{
				StageGridOccupation[(XPosition + X) * UnitYLenght + (YPosition + Y)] = true;
			}
		}
	}

    public void GenerateSpecialStage()
    {
        GameObject towerbackground = Instantiate(TowerBackgroundPrefab, new Vector3(0, TowerStageHeight * (TowerHeight) + TowerStageHeight * 0.5f, 1), Quaternion.identity);
        towerbackground.transform.localScale = new Vector3(TowerStageWidth, TowerStageHeight, 1);
        Instantiate(SpecialStagePrefab[Random.Range(0, SpecialStagePrefab.Length)], new Vector3(0, TowerStageHeight * (TowerHeight) + TowerStageHeight * 0.5f, 1), Quaternion.identity);
        TowerHeight += 1;
    }

	/// <summary>
	/// Blocks are placed in array order, so a random block avoids only the cells filled by earlier
	/// entries.
	/// </summary>
	public void GenerateStage(Block[] Blocks)
	{
        GameObject towerbackground = Instantiate(TowerBackgroundPrefab, new Vector3(0, TowerStageHeight * (TowerHeight) + TowerStageHeight * 0.5f, 1), Quaternion.identity);
        towerbackground.transform.localScale = new Vector3(TowerStageWidth, TowerStageHeight + 0.5f, 1);
        ResetStageGrid();


        for (int P = 0; P < Blocks.Length; P++)
		{
            if (Blocks[P].RandomPosition)
            {
                Vector2 FreePos = PlacePiece(Blocks[P].SizeX, Blocks[P].SizeY);
                if (FreePos.x < 0) continue;
                // Block is a struct, but the array is the caller's, so these writes change that
                // array.
                Blocks[P].PosX = Mathf.RoundToInt(FreePos.x);
                Blocks[P].PosY = Mathf.RoundToInt(FreePos.y);
            }
            
            FillGrid(Blocks[P].SizeX, Blocks[P].SizeY, Blocks[P].PosX, Blocks[P].PosY);
			// Cell units become world units: a 2×4 block at cell (7,8) with UnitSize 5 becomes
			// 10×20 at (35,40) within the floor.
			GeneratePiece(Blocks[P].SizeX * UnitSize, Blocks[P].SizeY * UnitSize, Blocks[P].PosX * UnitSize, Blocks[P].PosY * UnitSize, Blocks[P].State);
		}

        // The ground floor gets no vehicle; later floors alternate sides at the floor's bottom, so
        // with an 80-unit width floor 1 puts it at x = -60 and floor 2 at x = 60.
        if(TowerHeight >= 1)
        {
            Instantiate(VehiculePrefabs[UnityEngine.Random.Range(0, VehiculePrefabs.Length)], new Vector3((TowerHeight % 2) == 0 ? TowerStageWidth * 0.75f : -TowerStageWidth * 0.75f , TowerStageHeight * TowerHeight, 0), Quaternion.identity);
        }

        TowerHeight += 1;
	}

	/// <summary>
	/// The outline runs clockwise from the lower left: up the left side, across the top and down
	/// the right, with a midpoint on each side. A non-zero Chamfer cuts every corner, so a 20×10
	/// block at the origin with Chamfer 0.5 starts at (0.5,0), then (0,0.5).
	/// </summary>
	void GeneratePiece(float XSize, float YSize, float XPosition, float YPosition, int State)
	{
		Vector2[] Points;
		if (Chamfer == 0)
		{
			Points = new Vector2[8];
			Points[0] = new Vector2(XPosition, YPosition);
			Points[1] = new Vector2(XPosition, YPosition + YSize * 0.5f);
			Points[2] = new Vector2(XPosition, YPosition + YSize);
			Points[3] = new Vector2(XPosition + XSize * 0.5f, YPosition + YSize);
			Points[4] = new Vector2(XPosition + XSize, YPosition + YSize);
			Points[5] = new Vector2(XPosition + XSize, YPosition + YSize * 0.5f);
			Points[6] = new Vector2(XPosition + XSize, YPosition);
			Points[7] = new Vector2(XPosition + XSize * 0.5f, YPosition);
		}
		else
		{
			Points = new Vector2[12];
			Points[0] = new Vector2(XPosition + Chamfer, YPosition);
			Points[1] = new Vector2(XPosition, YPosition + Chamfer);
			Points[2] = new Vector2(XPosition, YPosition + YSize * 0.5f);
			Points[3] = new Vector2(XPosition, YPosition + (YSize - Chamfer));
			Points[4] = new Vector2(XPosition + Chamfer, YPosition + YSize);
			Points[5] = new Vector2(XPosition + XSize * 0.5f, YPosition + YSize);
			Points[6] = new Vector2(XPosition + (XSize - Chamfer), YPosition + YSize);
			Points[7] = new Vector2(XPosition + XSize, YPosition + (YSize - Chamfer));
			Points[8] = new Vector2(XPosition + XSize, YPosition + YSize * 0.5f);
			Points[9] = new Vector2(XPosition + XSize, YPosition + Chamfer);
			Points[10] = new Vector2(XPosition + (XSize - Chamfer), YPosition);
			Points[11] = new Vector2(XPosition + XSize * 0.5f, YPosition);
		}

        // Uvs are taken from floor coordinates before the piece is moved. The reference corners
        // (0,0), (0,H) and (W,H) pair with uvs (0,0), (0,1) and (1,1), which is u = x/W and v =
        // y/H, so one texture spans the whole floor.
        Vector2[] uv = MeshGenerator.MG.MeshSlicer.BarycentricCoordinates(new Vector2[] { new Vector2(0, 0), new Vector2(0, TowerStageHeight), new Vector2(TowerStageWidth, TowerStageHeight) }, new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1) }, Points);

		Material Mat;
		Shape NewShape;
		bool isDanger = false;
		// State -1 gives danger one time in five, because the integer Random.Range(0,5) returns
		// 0..4; State 0 is normal and any other value is danger.
		if (State == -1)
		{
			if (Random.Range(0, 5) == 0)
			{
				isDanger = true;
			}
			else
			{
				isDanger = false;
			}
		}
		else
		{
			isDanger = State == 0 ? false : true;
		}

        if (isDanger)
		{
			Mat = Instantiate(MeshGenerator.MG.DangerMaterial);
			Mat.mainTexture = TowerBackGroundTexture;
			NewShape = MeshGenerator.MG.CreateNewShape(Points, uv, Mat, null, 1, false);
			NewShape.IsDanger = true;
			NewShape.gameObject.layer = 12;
		}
        else
		{
			Mat = Instantiate(MeshGenerator.MG.ShapeMaterial);
			Mat.mainTexture = TowerBackGroundTexture;
			NewShape = MeshGenerator.MG.CreateNewShape(Points, uv, Mat, null, 1, false);
			NewShape.gameObject.layer = 10;
		}

		// Shifts the piece left by half the floor width to centre the floor on x = 0, and up to
		// the current floor.
		NewShape.transform.Translate(-TowerStageWidth * 0.5f, TowerStageHeight * TowerHeight, -1);

		Vector2 joinPos = NewShape.transform.position;
		GameObject JoinObj = new GameObject("Joint");
		JoinObj.transform.position = joinPos;
		AdaptiveFixedJoint JoinPhys = JoinObj.AddComponent<AdaptiveFixedJoint>();
		// The joint object sits at the shape's position and gets half the shape's mass as
		// MinMassBeforDestroy.
		JoinPhys.MinMassBeforDestroy = NewShape.Mass * 0.5f;

        if (isDanger)
        {
            GameObject Light = Instantiate(LightPrefab, JoinObj.transform);
            Light.transform.localPosition = Vector3.zero;
        }
	}

	public void GenerateBase()
	{
		// Whole-prefab floors are placed with their origin at the current floor's bottom.
		Instantiate(TowerBases[Random.Range(0, TowerBases.Length)], Vector3.up * TowerStageHeight * TowerHeight, Quaternion.identity);
		TowerHeight += 1;
	}

	public void GenerateStage()
	{
		Instantiate(TowerStages[Random.Range(0, TowerStages.Length)], Vector3.up * TowerStageHeight * TowerHeight, Quaternion.identity);
		TowerHeight += 1;
	}

	#endregion
}
