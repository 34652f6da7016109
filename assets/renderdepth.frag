#version 330
// Placeholder: distance to the light, scaled by the far plane, as depth.
uniform vec3 light_position;
uniform float far_plane;

in vec3 gWorld;

void main()
{
	gl_FragDepth = clamp(length(gWorld - light_position) / max(far_plane, 0.0001), 0.0, 1.0);
}
