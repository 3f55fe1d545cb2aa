#pragma once

class Counter
{
public:
	Counter();
	int Increment(int step);
private:
	int _count;
};
