/*
 * Once at start, reshapes this object's own mesh instance against the assigned collider. For each
 * vertex pair it casts from the second vertex toward the first, then straight down, and moves the
 * first vertex to where the rays hit. Nothing is recomputed afterwards.
 */
using UnityEngine;

public class WaveMeshAdjustment : MonoBehaviour 
{
	public Collider col;
	
	void Start ()
	{
		if(col == null)
		{
			Debug.LogWarning("Collider not assigned for " + gameObject.name + "'s WaveMeshAdjustment script.");
			return;
		}

		MeshFilter tRenderer = GetComponent< MeshFilter > ();
		Mesh tMesh = tRenderer.mesh;

		Transform tTransform = transform;
		
		// We want to copy the positions of our vertices so we can change them, copying them creates more (slow) hitches in Unity.
		Vector3[] vertexPositions = tMesh.vertices;
		
		Vector3 bottomVertToTopVertDir = Vector3.zero;
		Vector3 newVert = Vector3.zero;
		Vector3 rayStartPos = Vector3.zero;
		
		// We want to skip every two vertices since these should represent top and bottom (in world space) of the plane.
		for (int i = 1; i < vertexPositions.Length; i += 2) 
		{
			bottomVertToTopVertDir = vertexPositions[i-1] - vertexPositions[i];
			
			// We don't a ray that has no direction.
			if(tTransform.TransformDirection( bottomVertToTopVertDir ) == Vector3.zero)
			{
				continue;
			}
			
			RaycastHit hit;
			// Collider.Raycast tests only this collider. The ray starts at the second vertex in
			// world space and reaches 30 units.
			if (col.Raycast(new Ray(tTransform.TransformPoint(vertexPositions[i]), tTransform.TransformDirection(bottomVertToTopVertDir) ), out hit, 30.0f))
			{
				// Convert the world space hit position to the models local space.
				newVert = tTransform.InverseTransformPoint( hit.point );
				
				rayStartPos = newVert + (bottomVertToTopVertDir / 3);
				rayStartPos.y += 15;

				// This ray starts a third of the pair's direction past the first hit, raised 15
				// local units. It casts down in world space, and a hit replaces the first result.
				if(col.Raycast(new Ray(tTransform.TransformPoint(rayStartPos), -Vector3.up ), out hit, 30.0f))
				{
					newVert = tTransform.InverseTransformPoint( hit.point );
				}

				// Results above 1.5 in local y are flattened to 0.
				if(newVert.y > 1.5f)
				{
					newVert.y = 0;
				}
				
				// Modify the existing vertice that was at top, move it to bottom.
				vertexPositions[i-1] = newVert;
			}
		}
		
		// The vertices array is a copy, so the edits apply only when it is assigned back.
		tMesh.vertices = vertexPositions;
		tRenderer.mesh = tMesh;
	}
}
