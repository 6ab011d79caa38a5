/*
 * Replaces a scene object that has a PolygonCollider2D plus a MeshFilter or SpriteRenderer with a
 * Shape built by MeshGenerator, then destroys the object. Awake picks the mesh or sprite path,
 * which turns the collider outline into world points and per-point uvs, copies a material and
 * stores the created shape in NewShape. Awake then applies the danger and electric markings and
 * calls AssignMatter last, and both steps need NewShape to be set.
 */
using UnityEngine;

public class SliceableMaker : MonoBehaviour {

	/// <summary>
	/// Needed only on the sprite path, where a sprite object without it gets no shape; the mesh
	/// path copies the renderer's own material instead.
	/// </summary>
	public Material ShapeMaterial; // To assign prefabs

	public enum ShapeType
	{
		Mechanics,
		Mineral
	};
	public ShapeType ShapeMatter;
	public bool IsFixed = false;
	public float Density = 1; // OPTIONAL could be randomized
	public float GravityScale = 1; // OPTIONAL
	
	public bool IsDanger;
	public bool IsElectric;
	
	/// <summary>
	/// The copied material given to the shape; the danger and electric materials take their main
	/// texture from it.
	/// </summary>
	private Material Mat; // To assign colors or such
	private PolygonCollider2D SliceablePC;
	private MeshFilter SliceableMF;
	private SpriteRenderer SliceableSR;
	private Texture2D ShapeTx;
	private float UvPosRatio;
	private Vector2[] ShapePoints;
	private Vector2[] ShapeUvs;
	private HingeJoint2D TempHingeJoint;

	private Shape NewShape;
	private GameObject TempHingeGo;
	
	void Awake()
	{
		SliceablePC = gameObject.GetComponent<PolygonCollider2D>();
		SliceableMF = gameObject.GetComponent<MeshFilter>();
		SliceableSR = gameObject.GetComponent<SpriteRenderer>();
		
		// An object carrying both components takes the mesh path.
		if (SliceableMF != null)
		{
			MakeMeshSliceable();
		}
		else if (SliceableSR != null && ShapeMaterial != null)
		{
			MakeSpriteSliceable();
		}
		else
		{
			Debug.LogWarning("Sprite can't get a slice, NO MESHFILTER OR SPRITERENDERER = NO SLICE");
			return;
		}
		
		// Both paths set NewShape before this point; when the collider is missing they log and
		// leave without one, and there is nothing to mark.
		if (NewShape == null) return;
		if (IsDanger)
		{
			NewShape.MR.material = Instantiate(MeshGenerator.MG.DangerMaterial);
			// The shape keeps its own texture: the sprite's, or the mesh's own.
			NewShape.MR.material.SetTexture("_MainTex", Mat.mainTexture);
			// Layer 12 is also the layer TowerControl gives its danger pieces.
			NewShape.gameObject.layer = 12;
			NewShape.IsDanger = true;
		}
		// When both flags are set, this material replaces the danger one, while layer 12 and
		// IsDanger stay.
		if (IsElectric)
		{
			NewShape.MR.material = Instantiate(MeshGenerator.MG.ElectricMaterial);
            NewShape.MR.material.SetTexture("_MainTex", Mat.mainTexture);
			NewShape.IsElectric = true;
			GameControl.Control.AllElectric.Add(NewShape);
		}
		
		AssignMatter();
	}
	
	public void MakeMeshSliceable()
	{
		if (SliceablePC != null)
		{
			ShapePoints = new Vector2[SliceablePC.points.Length];
			ShapeUvs = new Vector2[SliceablePC.points.Length];
			
			for (int P = 0; P < SliceablePC.points.Length; P++)
			{
				// Collider points are local, so they are moved to world space to place the shape
				// where the object was: point (1,1) on an unrotated, unscaled object at (10,0)
				// becomes (11,1).
				ShapePoints[P] = transform.TransformPoint(SliceablePC.points[P]);
			}
			
			// The local collider points, not ShapePoints, are matched against the mesh vertices
			// because both are in the same local space; z is dropped first.
			ShapeUvs = MeshGenerator.MG.MeshSlicer.BarycentricCoordinates(ConvertV3ToV2(SliceableMF.mesh.vertices), SliceableMF.mesh.uv, SliceablePC.points);
			
			Mat = Instantiate(gameObject.GetComponent<Renderer>().material);
			// Looks up Resources/Textures/<main texture name>_Emissive and sets whatever Load
			// returns.
			Texture2D text = (Texture2D)Resources.Load("Textures/" + gameObject.GetComponent<Renderer>().material.mainTexture.name + "_Emissive");
            Debug.Log(text);
			Mat.SetTexture("_Emissive", text);
            NewShape = MeshGenerator.MG.CreateNewShape(ShapePoints, ShapeUvs, Mat, null, Density, IsFixed);
			NewShape.RB.gravityScale = GravityScale;
			
			// Destroy takes effect at the end of the frame, so Awake still marks and types
			// NewShape after this returns.
			Destroy(gameObject);
		}
		else
		{
			Debug.LogWarning("Mesh can't get a slice, NO POLYGONCOLLIDER = NO SLICE");
			// Without a collider the object is removed with no replacement, and NewShape stays
			// null.
			Destroy(gameObject);
		}
	}
	
	public void MakeSpriteSliceable()
	{
		if (SliceablePC != null)
		{
			ShapePoints = new Vector2[SliceablePC.points.Length];
			ShapeUvs = new Vector2[SliceablePC.points.Length];
			for (int P = 0; P < SliceablePC.points.Length; P++)
			{
				ShapePoints[P] = transform.TransformPoint(SliceablePC.points[P]);
			}
			
			ShapeUvs = MeshGenerator.MG.MeshSlicer.BarycentricCoordinates(SliceableSR.sprite.vertices, SliceableSR.sprite.uv, SliceablePC.points);
			
			Mat = Instantiate(ShapeMaterial);
			Mat.SetTexture("_MainTex", SliceableSR.sprite.texture);
			if (Resources.Load("Textures/" + (gameObject.GetComponent<SpriteRenderer>().sprite.texture.name) + "_Emissive") != null)
			{
				Texture2D text = (Texture2D)Resources.Load("Textures/" + (gameObject.GetComponent<SpriteRenderer>().sprite.texture.name) + "_Emissive");
                Mat.SetTexture("_Emissive", text);
			}
			NewShape = MeshGenerator.MG.CreateNewShape(ShapePoints, ShapeUvs, Mat, null, Density, IsFixed);
			NewShape.RB.gravityScale = GravityScale;
			
			Destroy(gameObject);
		}
		else
		{
			Debug.LogWarning("Sprite can't get a slice, NO POLYGONCOLLIDER = NO SLICE");
			Destroy(gameObject);
		}
	}
	
	public void AssignMatter()
	{
		switch (ShapeMatter)
		{
		case ShapeType.Mechanics:
			NewShape.Hit = NewShape.HitMechanics;
			break;
		case ShapeType.Mineral:
			NewShape.Hit = NewShape.HitMineral;
			break;
		// Any value outside the two enum members falls back to the mineral handler.
		default:
			NewShape.Hit = NewShape.HitMineral;
			break;
		}
	}
	
	/// <summary>
	/// Each Vector3 converts implicitly to a Vector2, which drops z.
	/// </summary>
	private Vector2[] ConvertV3ToV2(Vector3[] V3)
	{
		Vector2[] V2 = new Vector2[V3.Length];
		for (int V = 0; V < V3.Length; V++)
		{
			V2[V] = V3[V];
		}
		
		return V2;
	}
}
