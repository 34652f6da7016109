#version 330
// Placeholder: 9-tap Gaussian blur along x (horizontal != 0) or y.
uniform sampler2D scene;
uniform int horizontal;

in vec2 vUV;

out vec4 fragColor;

const float weight[5] = float[](0.227027, 0.1945946, 0.1216216, 0.054054, 0.016216);

void main()
{
	vec2 texel = 1.0 / vec2(textureSize(scene, 0));
	vec2 step = horizontal != 0 ? vec2(texel.x, 0.0) : vec2(0.0, texel.y);
	vec3 c = texture(scene, vUV).rgb * weight[0];
	for (int i = 1; i < 5; ++i)
	{
		c += texture(scene, vUV + step * float(i)).rgb * weight[i];
		c += texture(scene, vUV - step * float(i)).rgb * weight[i];
	}
	fragColor = vec4(c, 1.0);
}
