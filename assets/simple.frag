#version 330
// Placeholder: copies the scene.
uniform sampler2D scene;

in vec2 vUV;

out vec4 fragColor;

void main()
{
	fragColor = texture(scene, vUV);
}
