#version 330
// Placeholder: position and colour (L33tHax vertex layout).
layout(location = 0) in vec3 position;
layout(location = 1) in vec4 color;

uniform mat4 projection_matrix;
uniform mat4 view_matrix;
uniform mat4 model_matrix;

out vec4 vColor;

void main()
{
	vColor = color;
	gl_Position = projection_matrix * view_matrix * model_matrix * vec4(position, 1.0);
}
