class Template
{
public:
	static int Twice(int value)
	{
		return value * 2;
	}
};
