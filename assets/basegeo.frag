#version 330
// Placeholder: texture lit by the vertex light plus the base (extra) light, tinted; a zero tint
// counts as white.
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
	vec4 c = texture(diffuse, vUV.xy);
	vec3 tint = (tintColor == vec3(0.0)) ? vec3(1.0) : tintColor;
	vec3 light = clamp(vColor.rgb + baseLight, 0.0, 1.0);
	fragColor = vec4(c.rgb * tint * light, c.a * vColor.a);
}
