#version 330
// Placeholder: scene plus bloom, exposure tone map, gamma, colour crush (levels on a 0..255 scale).
uniform sampler2D scene;
uniform sampler2D bloom;
uniform float useBloom;
uniform float exposure;
uniform float gamma;
uniform float crushR;
uniform float crushG;
uniform float crushB;

in vec2 vUV;

out vec4 fragColor;

void main()
{
	vec3 c = texture(scene, vUV).rgb + useBloom * texture(bloom, vUV).rgb;
	c = vec3(1.0) - exp(-c * exposure);
	c = pow(c, vec3(1.0 / max(gamma, 0.0001)));
	vec3 levels = max(vec3(crushR, crushG, crushB), vec3(1.0));
	c = floor(c * levels + 0.5) / levels;
	fragColor = vec4(c, 1.0);
}
