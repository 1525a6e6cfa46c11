using UnityEngine;
using System.Collections.Generic;

public class LevelCurve : bcGameObject
{
	public class CurvePoint
	{
		public Vector2 pos;
		public float leftVel;	// y/x
		public float rightVel;
		public bool allowTopMesh;
	}

	public enum CurveType
	{
		FLOOR,
		CEILING
	};

	[System.Serializable]
	public class CurveMeshProps
	{
		public bool showMesh;
		public Material material;
		public float height;
		public bool uvByMeshHeight;
		public Vector2 uvTiling = Vector2.one;
		public Vector2 uvOffset = Vector2.zero;
		public Vector2 posOffset = Vector2.zero;

		public CurveMeshProps ShallowCopy()
		{
			return (CurveMeshProps)MemberwiseClone();
		}
	}

	[System.Serializable]
	public class LineProps
	{
		public bool show;
		public Material material;
		public Color color = new Color(0.1f,0.8f,0.2f);
		public float width = 0.1f;
	}

	[System.Serializable]
	public class WaveProps
	{
		public float height;
		public float length = 2f;
		public float scroll = 1f;
		public Vector2 texScroll = new Vector2(0f,0f);
	}


	public bool editorUpdate;
	public string saveAssetName;
	private string saveAssetPath = "Assets/LevelCurves/";

	List<CurvePoint> curvePoints = new List<CurvePoint>();
	
	Mesh mesh;
	
	private CollisionFlags defaultCollisionFlags;
									
	public CollisionFlags	collisionFlags = CollisionFlags.ALL;				// type of objects that this curve is solid to
	
	private Vector2		defaultPos = Vector2.zero;
		
	public CurveType	type;
	public int			orderInLayer = 0;

	public LineProps line;
	public CurveMeshProps curveMesh;
	public CurveMeshProps topMesh;
	
	static CurveMeshProps clipboardCurveMesh;
	static CurveMeshProps clipboardTopMesh;
	
	public LevelCurve morphCurve;
	public float morphAmount;
	public float autoMorphRate;		// if greater than zero the curve will be automatically divided between the parent and morph curve in the range 0..parentCurve
	
	/// <summary>
	/// The previous amount of morphing between two curves, used to calculate the morph velocity
	/// </summary>
	float lastMorphAmount;
	private float curveTime;

	private MovingObject mover;
	
	public WaveProps wave;
	float waveTime;
	float lastWaveTime;
	
	public float curveStep = 0.25f;

	public bool optimizeCurve = true;
	public float combineTolerance = 0.01f;

	public Vector2 minPos = new Vector2(0f,-10f);
	public Vector2 maxPos = new Vector2( 50f,  10f);
	
	public string sortingLayer = "Foreground";
	
	public GameObject[] attached = new GameObject[0];
	
	LineRenderer lineRender;
	MeshRenderer meshRender;
	
	List<Vector3> pointsList = new List<Vector3>();

	// The arrays that will store new vertices,
	// normals, ad uvs created by the script.
	Vector3[] newVertices;
	Vector3[] newNormals;
	Vector2[] newUV;

	public eSoundMaterial soundMaterial;

	void Awake()
	{
		defaultCollisionFlags = collisionFlags;
		defaultPos = transform.position;
		SetFromChildren(false);
		
		CreateMeshComponent();
		if (line.show)
		{
			CreateLineComponent();
		}
	}

	void	Start()
	{
		
		lastMorphAmount = morphAmount;
		lastWaveTime = waveTime;

		mover = GetComponent<MovingObject>();

		// CHARACTER is a group not a flag so it is replaced
		if (collisionFlags == CollisionFlags.CHARACTER)
		{
			collisionFlags = CollisionFlags.ALL;
		}
	}
	
	void	CreateLineComponent()
	{
		// A curve keeps one line renderer, so a second Generate Mesh reuses it.
		lineRender = GetComponent<LineRenderer>();
		if (lineRender == null)
		{
			lineRender = gameObject.AddComponent<LineRenderer>();
		}
		lineRender.material = line.material;
		lineRender.SetVertexCount(0);
		lineRender.SetWidth(line.width, line.width);
		
		lineRender.SetColors(line.color, line.color);
		
		lineRender.useWorldSpace = false;
		lineRender.sortingLayerName = sortingLayer;
		lineRender.sortingOrder = orderInLayer;
	}
	
	void CreateMeshComponent()
	{
		// add mesh components if they're missing
		if (GetComponent<MeshFilter>() == null)
		{
			gameObject.AddComponent<MeshFilter>();
		}
		if (GetComponent<MeshRenderer>() == null)
		{
			meshRender = gameObject.AddComponent<MeshRenderer>();
		}
		else
		{
			meshRender = GetComponent<MeshRenderer>();
		}
		
		meshRender.sortingLayerName = sortingLayer;
		meshRender.sortingOrder = orderInLayer;
	}
	
	void	SetMeshMaterials()
	{
		int numMeshes = GetNumSections();
		Material[] materials = new Material[numMeshes];
		int	sectionIdx = 0;
		
		// Material order must match the section order used in CreateMeshes: curve mesh first, then
		// top mesh.
		if (curveMesh.showMesh) materials[sectionIdx++] = curveMesh.material;
		if (topMesh.showMesh) materials[sectionIdx++] = topMesh.material;

		meshRender.sharedMaterials = materials;
	}

	/// <summary>
	/// See if this curve (floor or ceiling) is overlapping with the check flags (but compare an int -- so we can be overlapping with more than one flag)
	/// </summary>
	/// <returns><c>true</c>, if overlapping at least one flag was overlapping, <c>false</c> otherwise.</returns>
	/// <param name="checkFlags">Check flags.</param>
	public bool CheckCollisionFlags(CollisionFlags checkFlags)
	{
		 // collisionFlags is tested as a bit mask, so sharing any one flag counts as an overlap.
		 return ((collisionFlags & checkFlags) != 0);
	}

	public bool	overlaps(Vector2 pos, float playerRadius)
	{
		Vector2		maxMapPos = maxPos + new Vector2(transform.position.x, transform.position.y);
		Vector2		minMapPos = minPos + new Vector2(transform.position.x, transform.position.y);

		// check if this  position is within the position of this map piece
		if (pos.x + playerRadius < minMapPos.x || pos.x - playerRadius > maxMapPos.x ||
		    pos.y + playerRadius < minMapPos.y || pos.y - playerRadius > maxMapPos.y)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Calculates the position along the spline of the line component at the specified x position
	/// </summary>
	/// <param name="xPos">X position local to this transform.</param>
	public float GetCurveY(float xPos)
	{
		int startIdx = 0;
		int endIdx = 0;
		
		int numPoints = curvePoints.Count;
		
		if (numPoints == 0)
		{
			return 0f;
		}
		// Outside the control point range the curve is held flat at the first or last point's
		// height.
		if (numPoints == 1 || xPos < curvePoints[0].pos.x)
		{
			return curvePoints[0].pos.y;
		}
		if (xPos >= curvePoints[numPoints-1].pos.x)
		{
			return curvePoints[numPoints-1].pos.y;
		}
		
		for (int idx = 1; idx < numPoints; idx++)
		{
			if (curvePoints[idx].pos.x > xPos)
			{
				startIdx = idx - 1;
				endIdx = idx;
				break;
			}
		}
		// Segment slopes are stored as y per x. Scaling by the segment width turns them into per-t
		// slopes for the cubic blend. Example: rightVel 0.5 over a 4-unit segment gives a start
		// slope of 2.
		float t = (xPos - curvePoints[startIdx].pos.x) / (curvePoints[endIdx].pos.x - curvePoints[startIdx].pos.x);
		float startVel = curvePoints[startIdx].rightVel * (curvePoints[endIdx].pos.x - curvePoints[startIdx].pos.x);
		float endVel = curvePoints[endIdx].leftVel * (curvePoints[endIdx].pos.x - curvePoints[startIdx].pos.x);
		
		return bcUtil.CubicBlend(curvePoints[startIdx].pos.y, curvePoints[endIdx].pos.y, startVel, endVel, t);
	}
	
	public bool	GetAllowTopMesh(float xPos)
	{
		int numPoints = curvePoints.Count;
		
		if (numPoints == 0)
		{
			return false;
		}
		if (numPoints == 1 || xPos < curvePoints[0].pos.x)
		{
			return curvePoints[0].allowTopMesh;
		}
		if (xPos >= curvePoints[numPoints-1].pos.x)
		{
			return curvePoints[numPoints-1].allowTopMesh;
		}

		for (int idx = 1; idx < numPoints; idx++)
		{
			if (curvePoints[idx].pos.x > xPos)
			{
				int startIdx = idx - 1;
				return curvePoints[startIdx].allowTopMesh;
			}
		}
		// Only reached when xPos is NaN, since the earlier checks cover every number outside the
		// range.
		return true;
	}
	
	/// <summary>
	/// Returns the world position Y of the curve here -- combining the local position of this line.
	/// </summary>
	/// <returns>The height.</returns>
	/// <param name="xPosWS">X position world space.</param>
	public float	GetWorldPosY(float xPosWS)
	{
		float xPosLS = xPosWS - defaultPos.x;

		// Control points are stored with y negated (SetFromChildren passes -localPosition.y), so
		// the curve value is negated back before adding the world y of the transform.
		float yPosWS = -GetCurveY(xPosLS) + defaultPos.y;

		if (morphAmount > 0f && morphCurve != null)
		{
			float morphCurveYPosWS = morphCurve.GetWorldPosY(xPosWS);
			// linearly interpolate between this curve and the morph curve
			yPosWS = Mathf.Lerp(yPosWS, morphCurveYPosWS, morphAmount); 
		}
		
		// sinusoidal wave
		if (wave.height > 0f)
		{
			// Both waveTime and xPosWS move the phase, so the wave scrolls as waveTime advances.
			// One wavelength in x is 2 * wave.length, because x is scaled by PI/length, not by
			// 2*PI/length.
			yPosWS += Mathf.Sin(xPosWS*Mathf.PI/wave.length - waveTime) * wave.height;
		}
		return yPosWS;
	}

	/*
	 * Calculates the slope at the given world x position, in the stored form of the control
	 * points, whose y is negated: the normal (-dy, dx) gives -dy/dx as x over y.
	 */
	private float GetTangentAtPoint(float xPosWS)
	{
		Vector2 normal = GetNormalAtPoint(xPosWS);
		return normal.x / normal.y;
	}

	/*
	 * Calculate the normal at the given world space x position.
	 * We take three points and calculate tangents using those.
	 * to calculate a tangent on a cubic spline requires 4 points.
	 */
	public Vector2	GetNormalAtPoint(float xPosWS)
	{
		float coll = (type == CurveType.FLOOR) ? 1f : -1f;

		// Central difference over a 0.03 span gives (-dy, dx) for the surface, a vector
		// perpendicular to its slope. The sign flips for a ceiling so the normal points away from
		// the solid side. Example: a flat floor gives (0, 0.03), which normalizes to (0, 1).
		Vector2 normal = new Vector2(GetWorldPosY(xPosWS-0.015f) - GetWorldPosY(xPosWS+0.015f), 0.03f) * coll;
		normal.Normalize();
		return normal;
	}
	
	/// <summary>
	/// Gets the velocity of the LineComponent at the specified position.
	///	We use this to calculate boost amount from wave motion (for instance)
	/// </summary>
	/// <returns>The velocity at point.</returns>
	/// <param name="xPosWS">X position in world space.</param>
	public Vector2	GetVelocityAtPoint(float xPosWS)
	{
		Vector2	totalVel = Vector2.zero;
		if (mover != null)
		{
			totalVel += mover.velocity;
		}
		if (morphCurve != null)
		{
			float tempMorph = morphAmount;
			float thisPosition = GetWorldPosY(xPosWS);
			// Don't morph so we don't run into roundoff error morphing multiple times.
			// This isn't perfect since we're still inexact but works well enough
			morphAmount = lastMorphAmount;
			float lastPosition = GetWorldPosY(xPosWS);
			morphAmount = tempMorph;

			// This assumes the morph changed exactly once during the last fixed step.
			// lastMorphAmount is only updated in SetMorphAmount, so a curve that is not auto
			// morphing reports zero here.
			float morphVel = (thisPosition - lastPosition)/Time.fixedDeltaTime;
			totalVel += new Vector2(0f,morphVel);
		}
		if (wave.height > 0f)
		{
			// Don't boost any waving
			float tempWaveTime = waveTime;
			float thisPosition = GetWorldPosY(xPosWS);
			// Don't morph so we don't run into roundoff error morphing multiple times.
			// This isn't perfect since we're still inexact but works well enough
			waveTime = lastWaveTime;
			float lastPosition = GetWorldPosY(xPosWS);
			waveTime = tempWaveTime;
			
			// waveTime is swapped the same way as morphAmount above. lastWaveTime only changes
			// when the wave is scrolling, so a still wave gives zero speed.
			float waveVel = (thisPosition - lastPosition)/Time.fixedDeltaTime;
			totalVel += new Vector2(0f, waveVel);
		}
		return totalVel;
	}

	public void	AddPoint(float xPos, float yPos, float leftVel, float rightVel, bool allowTopMesh, bool autoVel)
	{

		int		numPoints = curvePoints.Count;
		int 	insertIdx = numPoints;

		// The insertion point keeps curvePoints sorted by x, which GetCurveY and GetAllowTopMesh
		// rely on. A point with the same x as an existing one goes after it.
		for (int idx = 0; idx < numPoints; idx++)
		{
			if (curvePoints[idx].pos.x > xPos)
			{
				insertIdx = idx;
				break;
			}
		}

		CurvePoint newCurvePoint = new CurvePoint();
		
		newCurvePoint.pos = new Vector2(xPos,yPos);
		newCurvePoint.allowTopMesh = allowTopMesh;

		if (autoVel)
		{
			// With autoVel set, the slope is taken from the existing curve at this x, so a point
			// added to an empty curve gets slope 0. GetTangentAtPoint takes a world x, so the local
			// xPos is offset by the curve's position.
			newCurvePoint.leftVel = GetTangentAtPoint(xPos + defaultPos.x);
			newCurvePoint.rightVel = newCurvePoint.leftVel;
		}
		else
		{
			newCurvePoint.leftVel = leftVel;
			newCurvePoint.rightVel = rightVel;
		}

		curvePoints.Insert(insertIdx, newCurvePoint);
	}
	public void SetPoint(float xPos, float yPos, float leftVel, float rightVel, bool allowTopMesh, int i)
	{
		// pos is a struct field reached through a class reference, so Set changes the stored point
		// in place.
		curvePoints[i].pos.Set(xPos, yPos);
		curvePoints[i].leftVel = leftVel;
		curvePoints[i].rightVel = rightVel;
		curvePoints[i].allowTopMesh = allowTopMesh;
	}
	
	/// <summary>
	/// rebuilds the splines by taking every child spline point and adding it in
	/// Used for editor preview
	/// </summary>
	public void SetFromChildren(bool bAllowEmpty)
	{
		

		// children are set in world space so fetch those in local space
		List<Component> childTransforms = new List<Component>(GetComponentsInChildren(typeof(Transform)));
		List<Transform> sortedTransforms = childTransforms.ConvertAll(delegate(Component c) { return (Transform)c; });
		sortedTransforms.Remove(this.transform);	// dont include ourselves in calculating the splines
		
		// sort via x position, we need that going forward
		sortedTransforms.Sort(delegate(Transform x, Transform y) {
			if (x.position.x < y.position.x) return -1;
			return 1;
		});
		
		if (sortedTransforms.Count == 0 && !bAllowEmpty)
		{
			return;		// dont set up with zero children
		}
		
		// When the child count matches, points are updated in place so data already held in
		// curvePoints is kept. Any other count rebuilds the list from the children.
		if (sortedTransforms.Count == curvePoints.Count)
		{
			// just update, don't wipe out (we might've loaded curve data and dont want to lose it)
			for (int idx = 0; idx < sortedTransforms.Count; idx++)
			{
				SplinePoint splineComp = sortedTransforms[idx].gameObject.GetComponent(typeof(SplinePoint)) as SplinePoint;
				// Y and tangents are negated to match the flipped-y storage. When useRightTangent
				// is false the right slope copies the left one, giving a smooth joint.
				SetPoint(sortedTransforms[idx].localPosition.x, -sortedTransforms[idx].localPosition.y, -splineComp.tangent, splineComp.useRightTangent ? -splineComp.rightTangent : -splineComp.tangent, splineComp.allowTopMesh, idx);
			}
		}
		else
		{
			Clear();
			for (int idx = 0; idx < sortedTransforms.Count; idx++)
			{
				SplinePoint splineComp = sortedTransforms[idx].gameObject.GetComponent(typeof(SplinePoint)) as SplinePoint;
				AddPoint(sortedTransforms[idx].localPosition.x,  -sortedTransforms[idx].localPosition.y, -splineComp.tangent, splineComp.useRightTangent ? -splineComp.rightTangent : -splineComp.tangent, splineComp.allowTopMesh, false);
			}
		}
	}
	
	public void	Clear()
	{
		curvePoints.Clear();
	}

	void OnDrawGizmos()
	{
		// Set the velocities if we're editing our splines
		SetFromChildren(true);

		// Create the points list for drawing the spline
		CreateRenderPointsList();
		
		// use local space for splines
		Gizmos.matrix = transform.localToWorldMatrix;

		Gizmos.color = Color.red;
		for (int idx = 0; idx < pointsList.Count-1; idx++)
		{
			Gizmos.DrawLine(pointsList[idx], pointsList[idx+1]);
		}
		
		if (GetComponent<MeshRenderer>() != null)
		{
			meshRender = GetComponent<MeshRenderer>();
		}
		
		// Update the mesh renderer even when gizmos draw
		if (meshRender != null)
		{
			meshRender.sortingLayerName = sortingLayer;
			meshRender.sortingOrder = orderInLayer;
			
			if (editorUpdate)
			{
				// It's ok to update meshes here since this is run when editor running and new data is configured
				CreateMeshes(false);
			}
		}
		
		// display bounds
		Gizmos.color = Color.gray;
		
		Gizmos.DrawLine(minPos, new Vector2(maxPos.x, minPos.y));
		Gizmos.DrawLine(new Vector2(maxPos.x, minPos.y), maxPos);
		Gizmos.DrawLine(maxPos, new Vector2(minPos.x, maxPos.y));
		Gizmos.DrawLine(new Vector2(minPos.x, maxPos.y), minPos);
		
		Gizmos.matrix = Matrix4x4.identity;
	}

	public void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.cyan;
		Gizmos.matrix = transform.localToWorldMatrix;
		
		// display velocity gizmos
		for (int idx = 0; idx < curvePoints.Count; idx++)
		{
			Vector3 pos = curvePoints[idx].pos;
			pos.y = -pos.y;
			Gizmos.DrawCube(pos, new Vector3(0.3f,0.3f,0.3f));
			
			Vector3 vec = new Vector3(1f, -curvePoints[idx].leftVel);
			vec.Normalize();
			Gizmos.DrawLine(pos-vec, pos);

			vec = new Vector3(1f, -curvePoints[idx].rightVel);
			vec.Normalize();
			Gizmos.DrawLine(pos, pos+vec);
		}
		
		Gizmos.matrix = Matrix4x4.identity;
	}

	void	CreateRenderPointsList()
	{
		defaultPos = transform.position;

		Vector2 pos = new Vector2(transform.position.x, transform.position.y);
		
		// Calculate our min/max in world space
		Vector2		maxMapPos = maxPos + pos;
		Vector2		minMapPos = minPos + pos;
		
		pointsList.Clear();
		
		// The step is clamped to at least 0.1 to cap the number of samples, and the clamped value
		// is written back to the field.
		curveStep = Mathf.Max(curveStep, 0.1f);
		
		float		compY = -100000f;
		float		deltaY = 0f;
		float		thisY = GetWorldPosY(minMapPos.x);
		int			numPoints = 0;
		
		// Samples run in world x across minPos..maxPos, but points are stored relative to the
		// transform, so the mesh and line live in local space.
		for (float xPos = minMapPos.x; xPos <= maxMapPos.x; xPos += curveStep)
		{
			
			// points inside of our curve are combined if we're within tolerance -- this reduces overhead
			if (optimizeCurve)
			{
				
				// Each sample looks one step ahead. If the next height lies within
				// combineTolerance of a straight extension of the last kept slope, this sample is
				// skipped. compY tracks that extension.
				float testX = xPos+curveStep;
				
				float nextY = GetWorldPosY(testX);
				
				// The last step within range is never skipped, so the end of the run is always
				// kept.
				if (numPoints > 0 && testX <= maxMapPos.x)
				{
					compY += deltaY;
					float dist = Mathf.Abs(nextY - compY);
					
					if (dist < combineTolerance)
					{
						thisY = nextY;
						continue;
					}
				}
				
				deltaY = nextY - thisY;
				
				compY = thisY+deltaY;
				
				pointsList.Add(new Vector3(xPos - pos.x, thisY-pos.y, 0f));
				
				numPoints++;
				thisY = nextY;
			}
			else
			{
				
				pointsList.Add(new Vector3(xPos - pos.x, GetWorldPosY(xPos) - pos.y, 0f));
			}
		}
		
	}
	
	void OnDestroy()
	{
	}
	
	[ContextMenu("Generate Mesh")]
	public void GenerateMesh()
	{
		CreateRenderPointsList();
		CreateMeshComponent();
		
		// Create the meshes (by modifying them) -- save them if we're playing
		CreateMeshes(true);
		
		SetMeshMaterials();
		
		if (line.show)
		{
			CreateLineComponent();
		}
	}
	
	[ContextMenu("Copy Mesh Properties")]
	public void CopyMeshProperties()
	{
		clipboardCurveMesh = curveMesh.ShallowCopy();
		clipboardTopMesh = topMesh.ShallowCopy();
	}
	
	[ContextMenu("Paste Mesh Properties")]
	public void PasteMeshProperties()
	{
		curveMesh = clipboardCurveMesh.ShallowCopy();
		topMesh = clipboardTopMesh.ShallowCopy();

		GenerateMesh();
	}

	public void GenerateMaterial()
	{

	}

	public int GetNumSections() {
		int numSections = curveMesh.showMesh ? 1 : 0;
		numSections += topMesh.showMesh ? 1 : 0;
		return numSections;
	}

	public void CreateMeshes(bool allowSave)
	{
		int numSections = GetNumSections ();
		// Generate our points for this mesh
		CreateRenderPointsList();

		// Each sample gives two vertices: the surface point and a lower point at the mesh bottom.
		int totalVertSize = pointsList.Count*2;

		// if we make changes to the mesh in the editor we need to recreate it so that we don't mess up the rendering
		bool isEditorMode = newVertices == null || totalVertSize*numSections != newVertices.Length || allowSave;

		if (isEditorMode)
		{
			newVertices = new Vector3[totalVertSize*numSections];
			newNormals = new Vector3[totalVertSize*numSections];
			newUV = new Vector2[totalVertSize*numSections];
			
			mesh = new Mesh();

			GetComponent<MeshFilter>().sharedMesh = mesh;

			mesh.subMeshCount = numSections;
			
			Debug.Log("New mesh created for " + this.name);
		}

		int sectionIdx = 0;
		int vertStart = 0;
		
		if (curveMesh.showMesh)
		{
			CreateMesh(curveMesh, sectionIdx, vertStart, isEditorMode);
			// Sections share one vertex array. The top mesh's vertices follow the curve mesh's
			// block, and each section gets its own submesh index.
			vertStart += totalVertSize;
			sectionIdx++;
		}
		if (topMesh.showMesh)
		{
			CreateMesh(topMesh, sectionIdx, vertStart, isEditorMode);
			sectionIdx++;
		}
	}

	public void UpdateDynamicMesh()
	{
		// Generate our points for this mesh
		CreateRenderPointsList();

		int totalVertSize = pointsList.Count*2;
		
		// if we make changes to the mesh in the editor we need to recreate it so that we don't mess up the rendering
		bool shouldCreateNew = mesh == null || newVertices == null || totalVertSize != newVertices.Length;
		
		if (shouldCreateNew)
		{
			newVertices = new Vector3[totalVertSize];
			newNormals = new Vector3[totalVertSize];
			newUV = new Vector2[totalVertSize];
			
			// The mesh made for the last point count is freed before its replacement.
			if (mesh != null)
			{
				Destroy(mesh);
			}
			mesh = new Mesh();
			
			// Using .mesh rather than .sharedMesh gives this renderer its own instance while it is
			// animated at runtime.
			GetComponent<MeshFilter>().mesh = mesh;
			
			mesh.subMeshCount = 1;
			
			Debug.Log("New Dynamic mesh created for " + this.name + "  verts " + totalVertSize);
		}

		// Only the curve mesh is rebuilt here, in one submesh. The top mesh is not drawn while the
		// curve moves.
		CreateMesh(curveMesh, 0, 0, shouldCreateNew);
		
		meshRender.sortingLayerName = sortingLayer;
		meshRender.sortingOrder = orderInLayer;
	}

	public void CreateMesh(CurveMeshProps meshProps, int sectionIdx, int vertStart, bool updateTris)
	{
		int pointCount = pointsList.Count;

		Vector3 normal = new Vector3(0f, 0f, -1f);
		
		float minHeight = minPos.y;
		float maxHeight = maxPos.y;

		int vertIdx = vertStart;

		for (int idx = 0; idx < pointCount; idx++)
		{
			// build mesh components
			newVertices[vertIdx] = pointsList[idx];
			newVertices[vertIdx+1] = pointsList[idx];

			// Vertices are clamped to minPos.y so the mesh never goes below the bounds box.
			newVertices[vertIdx].y = Mathf.Max (minHeight, newVertices[vertIdx].y);

			float	lowerMeshHeightPer = 1f;
			
			if (meshProps.height > 0f)
			{
				float newLowY = pointsList[idx].y - meshProps.height;
				newVertices[vertIdx + 1].y = Mathf.Max(minHeight, newLowY);
				
				// Update the height per for the UVs later
				if (newLowY < minHeight)
				{
					// When the bottom is clamped, the fraction of the full height still in use
					// shrinks the UV span, so the texture is cropped instead of squashed. Example:
					// height 4 with only 1 unit above the bound gives 0.25.
					lowerMeshHeightPer = Mathf.Abs(pointsList[idx].y - minHeight)/meshProps.height;
				}
			}
			else
			{
				newVertices[vertIdx + 1].y = minHeight;
			}
			
			// offsets
			newVertices[vertIdx].y  += meshProps.posOffset.y;
			newVertices[vertIdx+1].y  += meshProps.posOffset.y;
			newVertices[vertIdx].x  += meshProps.posOffset.x;
			newVertices[vertIdx+1].x  += meshProps.posOffset.x;
			
			newNormals[vertIdx] = normal;
			newNormals[vertIdx+1] = normal;
			
			if (meshProps.uvByMeshHeight)
			{
				// U is mapped across the bounds width in local x, so the texture tiles uvTiling.x
				// times over the box.
				newUV[vertIdx].x = (newVertices[vertIdx].x - minPos.x)/(maxPos.x - minPos.x) * meshProps.uvTiling.x;
				newUV[vertIdx].y = 1f;

				newUV[vertIdx+1].x = newUV[vertIdx].x;
				newUV[vertIdx+1].y = 1f - lowerMeshHeightPer * meshProps.uvTiling.y;
			}
			else
			{
				newUV[vertIdx].x = (newVertices[vertIdx].x - minPos.x)/(maxPos.x - minPos.x) * meshProps.uvTiling.x;
				newUV[vertIdx].y = (newVertices[vertIdx].y - minHeight)/(maxHeight - minHeight) * meshProps.uvTiling.y;
				
				newUV[vertIdx+1].x = newUV[vertIdx].x;
				newUV[vertIdx+1].y = (newVertices[vertIdx+1].y - minHeight)/(maxHeight - minHeight) * meshProps.uvTiling.y;
			}
			
			newUV[vertIdx] += meshProps.uvOffset;
			newUV[vertIdx+1] += meshProps.uvOffset;
			
			vertIdx += 2;
		}
		
		// Assign our mesh's properties
		mesh.vertices = newVertices;
		mesh.uv = newUV;
		
		if (updateTris)
		{
			// Each pair of neighbouring samples forms a quad of two triangles, for 2*(count-1)
			// triangles. Fewer than 2 points gives no triangles.
			int numTriangles = (pointCount-1) * 2;
			
			int[] newTriangles = new int[numTriangles*3];
			
			// idx steps by 2, once for each quad. Vertex idx is the surface point and idx+1 is its
			// lower point, and each quad joins these to the next pair at idx+2 and idx+3.
			for (int idx = 0; idx < numTriangles; idx+=2)
			{
				int triIdx = idx*3;
				newTriangles[triIdx++] = vertStart + idx;
				newTriangles[triIdx++] = vertStart + idx+2;
				newTriangles[triIdx++] = vertStart + idx+3;
				
				newTriangles[triIdx++] = vertStart + idx;
				newTriangles[triIdx++] = vertStart + idx+3;
				newTriangles[triIdx++] = vertStart + idx+1;
			}
			
			mesh.normals = newNormals;
			mesh.SetTriangles(newTriangles, sectionIdx);
		}
	}
	
	void Update()
	{
		// don't call this in editor (causes flashing line renderer)
		if (pointsList.Count == 0)
		{
			CreateRenderPointsList();
		}
		
		if (line.show)
		{
			lineRender.SetVertexCount(pointsList.Count);
			
			for (int idx = 0; idx < pointsList.Count; idx++)
			{
				lineRender.SetPosition(idx, pointsList[idx] );
			}
		}
	}
	
	void SetMorphAmount(float newMorphAmount)
	{
		lastMorphAmount = morphAmount;
		morphAmount = newMorphAmount;
	}
	
	public override void OnLevelReset()
	{
		collisionFlags = defaultCollisionFlags;
		curveTime = 0f;
		waveTime = 0f;
		// Runs one zero-length step so the morph, the wave and attached objects return to their
		// reset state.
		PrePlayerFixedUpdate(0f);
	}

	public void PrePlayerFixedUpdate (float deltaTime) {

		// update morph amount based on sinusoidal curve
		if (autoMorphRate > 0f && morphCurve != null)
		{
			curveTime += deltaTime * autoMorphRate;
			// Cos maps the curve time into 0..1. It starts at 1, fully morphed, when curveTime is
			// 0 after a level reset.
			SetMorphAmount (Mathf.Cos(curveTime)*0.5f + 0.5f);

			if (curveMesh.showMesh)
			{
				UpdateDynamicMesh();
			}
			else if (line.show)
			{
				CreateRenderPointsList();
			}
		}

		if (wave.height > 0f && wave.scroll != 0f)
		{
			lastWaveTime = waveTime;
			waveTime += deltaTime * wave.scroll;
			// Wave texture scroll writes into the shared curveMesh props, so the offset keeps
			// building up over time.
			curveMesh.uvOffset += deltaTime * wave.texScroll;
			
			if (curveMesh.showMesh)
			{
				UpdateDynamicMesh();
			}
			else if (line.show)
			{
				CreateRenderPointsList();
			}
		}

		// Update our attached objects.
		for (int attIdx = 0; attIdx < attached.Length; attIdx++)
		{
			if (attached[attIdx] != null)
			{
				Vector3 origPos = attached[attIdx].transform.position;

				// Attached objects keep their x and snap to the surface height, including morph
				// and wave.
				origPos.y = GetWorldPosY(origPos.x);

				// Calculate the tangent to see how much we should move the attached object on the Y axis
				Vector2 normal = GetNormalAtPoint(origPos.x);

				// Get the velocity of the line at the specific point, we might have morphed so we
				//	need to account for motion on Y
				Vector2 attachedVelocity = GetVelocityAtPoint(origPos.x);

				// update the position of the attached object with any morph/wave factors accounted for
				attached[attIdx].transform.position = origPos;

				// quat.angle = angleRad * Mathf.Rad2Deg with angleRad == Mathf.Acos(y-unit)
				float ny = Mathf.Clamp(normal.y, -1f, 1f);

				// get the normal as an angle
				float angleRad = (normal.x < 0f) ? Mathf.Acos(-ny) : -Mathf.Acos(-ny);

				// with the angle we construct a rotation quaternion on the attached object
				float angle = 180f - (angleRad/Mathf.PI)*180f;
				
				attached[attIdx].transform.localRotation = Quaternion.AngleAxis(angle, new Vector3(0f,0f,1f));

				// This is an extra component we have to set to properly configure the attached object -- AFTER the rotation
				LevelShape levelShape = attached[attIdx].GetComponent(typeof(LevelShape)) as LevelShape;
				
				if (levelShape != null)
				{
					levelShape.UpdatePhysicsShapeForAttachment(origPos, attachedVelocity, angle, deltaTime);
				}
			}
		}
	}
}
