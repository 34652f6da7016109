#version 330
// Placeholder world-geometry vertex shader (vertex layout of ShaderBase.SetupVertexBuffer).
layout(location = 0) in vec3 position;
layout(location = 1) in vec3 normal;
layout(location = 2) in vec4 texcoord;
layout(location = 3) in vec4 color;

uniform mat4 projection_matrix;
uniform mat4 view_matrix;
uniform mat4 model_matrix;

out vec4 vUV;
out vec4 vColor;
out vec3 vWorld;
out vec3 vNormal;

void main()
{
	vec4 world = model_matrix * vec4(position, 1.0);
	vUV = texcoord;
	vColor = color;
	vWorld = world.xyz;
	vNormal = mat3(model_matrix) * normal;
	gl_Position = projection_matrix * view_matrix * world;
}
