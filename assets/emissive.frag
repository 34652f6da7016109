#version 330
// Placeholder: the emissive texture (unit 3), tinted; a zero tint counts as white.
uniform sampler2D emissive;
uniform vec3 tintColor;

in vec4 vUV;
in vec4 vColor;
in vec3 vWorld;
in vec3 vNormal;

out vec4 fragColor;

void main()
{
	vec3 tint = (tintColor == vec3(0.0)) ? vec3(1.0) : tintColor;
	fragColor = vec4(texture(emissive, vUV.xy).rgb * tint, 1.0);
}
