#version 330
// Placeholder: texture times vertex colour, tinted; a zero tint or base light counts as white.
uniform sampler2D diffuse;
uniform vec3 tintColor;
uniform vec3 baseLight;

in vec4 vUV;
in vec4 vColor;
in vec3 vWorld;
in vec3 vNormal;

out vec4 fragColor;

void main()
{
	vec4 c = texture(diffuse, vUV.xy) * vColor;
	vec3 tint = (tintColor == vec3(0.0)) ? vec3(1.0) : tintColor;
	vec3 light = (baseLight == vec3(0.0)) ? vec3(1.0) : baseLight;
	fragColor = vec4(c.rgb * tint * light, c.a);
}
