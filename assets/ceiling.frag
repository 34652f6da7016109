#version 330
// Placeholder: sky texture laid over the world xy plane, scrolled by the sky offset.
uniform sampler2D diffuse;
uniform vec3 ceiling_sky_offset;

in vec4 vUV;
in vec4 vColor;
in vec3 vWorld;
in vec3 vNormal;

out vec4 fragColor;

void main()
{
	fragColor = texture(diffuse, vWorld.xy * 0.1 + ceiling_sky_offset.xy) * vColor;
}
