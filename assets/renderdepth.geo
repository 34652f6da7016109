#version 330
// Placeholder: each triangle is drawn into all six faces of the layered cube depth map.
layout(triangles) in;
layout(triangle_strip, max_vertices = 18) out;

uniform mat4 shadowMatrices[6];

out vec3 gWorld;

void main()
{
	for (int face = 0; face < 6; ++face)
	{
		for (int i = 0; i < 3; ++i)
		{
			gWorld = gl_in[i].gl_Position.xyz;
			gl_Layer = face;
			gl_Position = shadowMatrices[face] * gl_in[i].gl_Position;
			EmitVertex();
		}
		EndPrimitive();
	}
}
