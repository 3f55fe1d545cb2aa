#pragma once

class Counter
{
public:
	Counter();
	int Increment(int value);
private:
	int _count;
};
