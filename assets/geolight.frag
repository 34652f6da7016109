#version 330
// Placeholder: one point light, linear falloff, Lambert term.
uniform sampler2D diffuse;
uniform vec3 light_position;
uniform float inv_light_radius_squared;
uniform float light_intensity;
uniform vec3 light_color;

in vec4 vUV;
in vec4 vColor;
in vec3 vWorld;
in vec3 vNormal;

out vec4 fragColor;

void main()
{
	vec4 c = texture(diffuse, vUV.xy) * vColor;
	vec3 d = light_position - vWorld;
	float atten = clamp(1.0 - dot(d, d) * inv_light_radius_squared, 0.0, 1.0);
	float lambert = max(dot(normalize(vNormal), normalize(d)), 0.0);
	fragColor = vec4(c.rgb * light_color * light_intensity * atten * lambert, c.a);
}
