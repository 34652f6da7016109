#version 330
// Placeholder: shows a depth texture as grey.
uniform sampler2D scene;

in vec2 vUV;

out vec4 fragColor;

void main()
{
	float d = texture(scene, vUV).r;
	fragColor = vec4(d, d, d, 1.0);
}
