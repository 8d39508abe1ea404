/*
 * Draws debug polylines in screen space after a camera finishes rendering. Callers register a
 * vertex list per key object through UpdateVerts, and OnPostRender draws every registered list
 * with immediate-mode GL lines, converting points through IsoTransform.iso2Screen. A frame counter
 * moves a blue highlight along each line every five frames. Lists are stored by reference, so
 * later edits to a passed list show on the next frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class LineDebugRenderer : MonoBehaviour {
	/// <summary>
	/// Each key in this map always has an entry in m_colors, because both UpdateVerts overloads set
	/// the two maps together.
	/// </summary>
	Dictionary<object, List<Vector3>> m_vertsByObject;
	int m_frameCounter;
	Material m_lineMaterial;
	Dictionary<object, Color> m_colors;
	
	void Awake() {
        m_frameCounter = 0;
        m_vertsByObject = new Dictionary<object, List<Vector3>>();
        m_colors = new Dictionary<object, Color>();
	}
	
	public void UpdateVerts(object debugObject, List<Vector3> verts) {
		// Re-registering the same key replaces its vertices and resets its colour to red.
		m_vertsByObject[debugObject] = verts;
		m_colors[debugObject] = Color.red;
	}

	public void UpdateVerts(object debugObject, List<Vector3> verts, Color color) {
		m_vertsByObject[debugObject] = verts;
		m_colors[debugObject] = color;
	}
	
	void CreateLineMaterial() {
		if (!m_lineMaterial) {
			// Built once, lazily, from inline shader source with alpha blending and no depth
			// writes or culling.
			m_lineMaterial = new Material("Shader \"Lines/Colored Blended\" {SubShader { Pass {     Blend SrcAlpha OneMinusSrcAlpha     ZWrite Off Cull Off Fog { Mode Off }     BindChannels {      Bind \"vertex\", vertex Bind \"color\", color }} } }");
			// HideAndDontSave keeps the material out of the hierarchy and stops it being saved or
			// unloaded with the scene.
			m_lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			m_lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
		}
	}
	
	// Will be called after all regular rendering is done
	void OnPostRender() {
        CreateLineMaterial();
        // Apply the line material
        GL.PushMatrix();// Set transformation matrix for drawing to
        m_lineMaterial.SetPass(0);	// Apply material properties already applied to the m_lineMaterial variable

        m_frameCounter++;
        
        foreach (var kvp in m_vertsByObject) {
        	Render(kvp.Value, m_colors[kvp.Key]);
        }
        
		GL.PopMatrix();// Restore the transformation matrix for normal rendering
	}
	
	void Render(List<Vector3> verts, Color color) {
        if (verts.Count == 0) {
            return;
        }

        Color inside = Color.blue;
        Color outside = Color.white;
        // Picks the highlighted vertex: with m_frameCounter 12 and 4 vertices, (12 / 5) % 4 = 2,
        // so vertex 1 is drawn blue in both segments touching it; when count is 0 no vertex is
        // highlighted.
        int count = (m_frameCounter / 5) % verts.Count;
		GL.Begin(GL.LINES);
        Vector3 last = Vector3.zero;
        Vector3 current = Vector3.zero;
		for (int i = 1; i < verts.Count; i++) {
        	float px = 0f;
        	float py = 0f;
        	float px2 = 0f;
        	float py2 = 0f;
        	last = new Vector3(verts[i-1].x + px, verts[i-1].y + py, 0);
        	current = new Vector3(verts[i].x + px2, verts[i].y + py2, 0);

			last = IsoTransform.iso2Screen(last);
			current = IsoTransform.iso2Screen(current);

			GL.Color(color);
			// Every vertex also gets a short tick 25 units up and 5 units left for red lines or
			// right for any other colour.
			GL.Vertex(last);
			last.y += 25;
			if (color == Color.red) { last.x -= 5; } else { last.x += 5; }
			GL.Vertex(last);
			last.y -= 25;
			if (color == Color.red) { last.x += 5; } else { last.x -= 5; }
			if (i == count) { GL.Color(inside); }
			else { GL.Color(outside); }
			GL.Vertex(last);
			if (i+1 == count) { GL.Color(inside); }
			else { GL.Color(outside); }
			GL.Vertex(current);
        }
        
        // The loop draws ticks only at segment starts, so the last vertex gets its tick here.
        GL.Color(color);
        GL.Vertex(current);
        current.y += 25;
        if (color == Color.red) { current.x -= 5; } else { current.x += 5; }
        GL.Vertex(current);
        current.y -= 25;
        if (color == Color.red) { current.x += 5; } else { current.x -= 5; }
        
        
		GL.End();
	}
}
