#version 330
// Placeholder: sky texture in screen space, scrolled by the sky offset.
uniform sampler2D diffuse;
uniform vec2 screen_size;
uniform vec3 horizon_sky_offset;

in vec4 vUV;
in vec4 vColor;
in vec3 vWorld;
in vec3 vNormal;

out vec4 fragColor;

void main()
{
	fragColor = texture(diffuse, gl_FragCoord.xy / max(screen_size, vec2(1.0)) + horizon_sky_offset.xy) * vColor;
}
