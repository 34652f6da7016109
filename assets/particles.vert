#version 330
// Placeholder: camera-facing particle quads (Particles vertex layout), as the fixed-function path.
layout(location = 0) in vec3 corner;
layout(location = 1) in vec3 center;
layout(location = 2) in vec4 color;

uniform mat4 projection_matrix;
uniform mat4 view_matrix;
uniform mat4 model_matrix;
uniform mat4 cammat;
uniform mat4 thingmat;

out vec4 vColor;

void main()
{
	vec4 world = thingmat * vec4(center, 1.0) + cammat * vec4(corner, 0.0);
	vColor = color;
	gl_Position = projection_matrix * view_matrix * model_matrix * vec4(world.xyz, 1.0);
}
