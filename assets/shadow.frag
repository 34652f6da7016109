#version 330
// Placeholder: geolight.frag with a cube shadow map lookup.
uniform sampler2D diffuse;
uniform samplerCubeShadow shadowmap;
uniform vec3 light_position;
uniform float inv_light_radius_squared;
uniform float light_intensity;
uniform vec3 light_color;
uniform float shadowfar_plane;
uniform float shadowStrength;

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
	float lit = texture(shadowmap, vec4(-d, length(d) / max(shadowfar_plane, 0.0001) - 0.005));
	lambert *= mix(1.0, lit, clamp(shadowStrength, 0.0, 1.0));
	fragColor = vec4(c.rgb * light_color * light_intensity * atten * lambert, c.a);
}
