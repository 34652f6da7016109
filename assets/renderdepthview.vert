#version 330
// Placeholder: one cube face of a point light's depth map per pass.
layout(location = 0) in vec3 position;

uniform mat4 model_matrix;
uniform mat4 lightSpaceMatrix;

out vec3 gWorld;

void main()
{
	vec4 world = model_matrix * vec4(position, 1.0);
	gWorld = world.xyz;
	gl_Position = lightSpaceMatrix * world;
}
